/*
 * Builds a fixed-layout, modal registration dialog around a LicenseManager: a status card, three
 * numbered step cards (open the payment page, copy the installation ID, enter a passcode) and a
 * close button. The license object supplies the installation ID, formats typed passcodes, performs
 * registration and reports whether the copy is registered. UpdateState repaints the status card
 * and enables or disables the passcode input from that registered flag; it runs once the
 * constructor has created every control, and again after a successful Register call. Callers read
 * RegistrationChanged after the dialog closes. Two nested controls, CircleLabel and RoundedPanel,
 * rebuild their clipping Region whenever they resize.
 */
using System.Diagnostics;

namespace EstatePlanningCalculatorPro;

internal sealed class RegistrationForm : Form
{
   /// <summary>
   /// Shared palette; Amber and Green are swapped onto the status icon by UpdateState, and Blue is
   /// restored on the register button while unregistered.
   /// </summary>
   private static readonly Color Navy = Color.FromArgb(18, 49, 76);
   private static readonly Color Blue = Color.FromArgb(24, 112, 184);
   private static readonly Color PaleBlue = Color.FromArgb(242, 247, 252);
   private static readonly Color Border = Color.FromArgb(218, 228, 238);
   private static readonly Color Muted = Color.FromArgb(83, 99, 117);
   private static readonly Color Green = Color.FromArgb(27, 106, 69);
   private static readonly Color Amber = Color.FromArgb(194, 124, 8);
   private const string RegistrationUrl = "https://www.ixbedex.com/payment-confirmation.php?product=estate-planning-calculator";
   private readonly LicenseManager _license;
   private readonly Label _statusTitle;
   private readonly Label _statusDetail;
   private readonly CircleLabel _statusIcon;
   private readonly TextBox _passcode;
   private readonly Button _registerButton;
   /// <summary>
   /// Becomes true only after a successful Register call and is never set back to false here, so
   /// the owner can read it after ShowDialog returns.
   /// </summary>
   public bool RegistrationChanged { get; private set; }

   /// <summary>
   /// Clips itself to an ellipse filling its client rectangle. Setting Size in an initializer
   /// raises OnResize, so a 42x42 label becomes a 42-pixel circle.
   /// </summary>
   private sealed class CircleLabel : Label
   {
      protected override void OnResize(EventArgs e)
      {
         base.OnResize(e);
         using var path = new System.Drawing.Drawing2D.GraphicsPath();
         path.AddEllipse(ClientRectangle);
         Region = new Region(path);
      }
   }

   /// <summary>
   /// Every child is placed at fixed pixel coordinates inside the 900x690 client area, with Dpi
   /// auto-scaling applied by WinForms. The readonly fields must all be assigned before the final
   /// UpdateState call, which writes to each of them.
   /// </summary>
   public RegistrationForm(LicenseManager license)
   {
      _license = license;
      Text = "Register Estate Planning Calculator Pro";
      StartPosition = FormStartPosition.CenterParent;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = MinimizeBox = false;
      ShowInTaskbar = false;
      ClientSize = new Size(900, 690);
      // This is the outer window size, so it is larger than ClientSize by the frame and title bar.
      MinimumSize = new Size(916, 729);
      Font = new Font("Segoe UI", 9.5f);
      AutoScaleMode = AutoScaleMode.Dpi;
      BackColor = Color.White;

      // The header is docked to the top with height 126, which is why the first card starts at
      // y=150.
      BuildHeader();

      // Current status
      var statusCard = new RoundedPanel
      {
         Location = new Point(26, 150), Size = new Size(848, 84),
         BackColor = Color.FromArgb(247, 251, 255), BorderColor = Color.FromArgb(203, 220, 238), CornerRadius = 10
      };
      // Starts in the unregistered look; UpdateState overwrites text and color either way.
      _statusIcon = new CircleLabel
      {
         Text = "!", Location = new Point(22, 20), Size = new Size(42, 42),
         BackColor = Amber, ForeColor = Color.White, Font = new Font("Segoe UI", 15f, FontStyle.Bold),
         TextAlign = ContentAlignment.MiddleCenter
      };
      _statusTitle = new Label { AutoSize = true, Location = new Point(82, 16), Font = new Font("Segoe UI", 12.5f, FontStyle.Bold), ForeColor = Color.FromArgb(26, 48, 76) };
      _statusDetail = new Label { Location = new Point(82, 45), Size = new Size(730, 26), Font = new Font("Segoe UI", 9.5f), ForeColor = Muted };
      statusCard.Controls.AddRange(new Control[] { _statusIcon, _statusTitle, _statusDetail });
      Controls.Add(statusCard);

      // Step 1
      var step1 = CreateStepCard(1, "Purchase and verify payment", "Complete the purchase through IxbeDex.com and verify your payment online.", new Point(26, 250), new Size(848, 104));
      var verifyButton = CreatePrimaryButton("Verify Payment", new Size(170, 44));
      verifyButton.Location = new Point(650, 30);
      // OpenUrl discards launch failures, so a click that cannot start a browser does nothing
      // visible.
      verifyButton.Click += (_, _) => OpenUrl(RegistrationUrl);
      step1.Controls.Add(verifyButton); Controls.Add(step1);

      // Step 2
      var step2 = CreateStepCard(2, "Copy Installation ID", "Use this Installation ID on the IxbeDex.com payment-confirmation page.", new Point(26, 370), new Size(848, 118));
      // TabStop is false so keyboard focus skips this box, but its text can still be selected with
      // the mouse.
      var installBox = new TextBox { Text = _license.InstallationId, ReadOnly = true, Location = new Point(104, 72), Size = new Size(526, 31), BorderStyle = BorderStyle.FixedSingle, BackColor = Color.White, ForeColor = Color.FromArgb(26, 48, 76), Font = new Font("Consolas", 12f, FontStyle.Bold), TabStop = false };
      var copy = CreateSecondaryButton("Copy ID", new Size(170, 36));
      copy.Location = new Point(650, 68);
      // Each click shows "Copied" for 1400 ms using its own timer, which stops and disposes itself
      // on the first tick. The IsDisposed check skips restoring the label if the form has already
      // been closed in the meantime.
      copy.Click += (_, _) => { Clipboard.SetText(_license.InstallationId); copy.Text = "Copied"; var timer = new System.Windows.Forms.Timer { Interval = 1400 }; timer.Tick += (_, _) => { timer.Stop(); timer.Dispose(); if (!IsDisposed) copy.Text = "Copy ID"; }; timer.Start(); };
      step2.Controls.AddRange(new Control[] { installBox, copy }); Controls.Add(step2);

      // Step 3
      var step3 = CreateStepCard(3, "Enter passcode", "Paste the passcode returned by IxbeDex.com, then click Register Software.", new Point(26, 504), new Size(848, 120));
      // MaxLength 25 matches the placeholder pattern: a five-character prefix with hyphen plus
      // twenty characters. Upper casing is applied as the user types.
      _passcode = new TextBox { Location = new Point(104, 74), Size = new Size(526, 31), BorderStyle = BorderStyle.FixedSingle, Font = new Font("Consolas", 11.5f, FontStyle.Bold), MaxLength = 25, CharacterCasing = CharacterCasing.Upper, PlaceholderText = "EPC1-XXXXXXXXXXXXXXXXXXXX" };
      // Rewrites the text only when FormatPasscode returns a full 25-character value that differs
      // from what is shown. Assigning Text raises this handler again, and the inequality test
      // keeps it from assigning the same value a second time.
      _passcode.TextChanged += (_, _) =>
      {
         var formatted = LicenseManager.FormatPasscode(_passcode.Text);
         if (formatted.Length == 25 && _passcode.Text != formatted)
         {
            _passcode.Text = formatted;
            // Replacing Text resets the caret, so it is moved to the end to let typing continue.
            _passcode.SelectionStart = _passcode.Text.Length;
         }
      };
      _registerButton = CreatePrimaryButton("Register Software", new Size(170, 42));
      _registerButton.Location = new Point(650, 69);
      // Also reachable with Enter, because this button becomes the form's AcceptButton below.
      _registerButton.Click += RegisterClicked;
      step3.Controls.AddRange(new Control[] { _passcode, _registerButton }); Controls.Add(step3);

      var divider = new Panel { Location = new Point(26, 640), Size = new Size(848, 1), BackColor = Color.FromArgb(228, 233, 239) };
      Controls.Add(divider);

      var support = new LinkLabel { Text = "Need help?  info@ixbedex.com   •   (555) 010-0175", AutoSize = true, Location = new Point(32, 659), Font = new Font("Segoe UI", 9.5f), LinkColor = Color.FromArgb(26, 103, 204), ActiveLinkColor = Color.FromArgb(18, 78, 155) };
      support.LinkClicked += (_, _) => OpenUrl("https://www.ixbedex.com/contact.htm");
      Controls.Add(support);

      var close = CreateSecondaryButton("Close", new Size(118, 36));
      close.Location = new Point(756, 651);
      // In a modal dialog this result closes the form; as CancelButton it also answers Escape.
      close.DialogResult = DialogResult.Cancel;
      Controls.Add(close);
      CancelButton = close;
      AcceptButton = _registerButton;
      // Must run last, because it writes to the status labels, passcode box and register button
      // created above.
      UpdateState();
   }

   /// <summary>
   /// Docked top, so it spans the full width regardless of the fixed card positions.
   /// </summary>
   private void BuildHeader()
   {
      var header = new Panel { Dock = DockStyle.Top, Height = 126, BackColor = Navy };
      var title = new Label { Text = "Register Estate Planning Calculator Pro", ForeColor = Color.White, Font = new Font("Segoe UI", 19f, FontStyle.Bold), AutoSize = true, Location = new Point(34, 26) };
      var sub = new Label { Text = "Activate this copy with a computer-specific passcode.", ForeColor = Color.FromArgb(221, 232, 242), Font = new Font("Segoe UI", 11f), AutoSize = true, Location = new Point(36, 72) };
      header.Controls.AddRange(new Control[] { title, sub });
      Controls.Add(header);
   }

   /// <summary>
   /// Produces a white rounded card with a numbered circular badge, a heading and a description in
   /// the left 630 pixels. Callers add their own input at x=104 and their button at x=650.
   /// </summary>
   private RoundedPanel CreateStepCard(int number, string heading, string detail, Point location, Size size)
   {
      var card = new RoundedPanel { Location = location, Size = size, BackColor = Color.White, BorderColor = Border, CornerRadius = 10 };
      var badge = new CircleLabel { Text = number.ToString(), Location = new Point(22, 26), Size = new Size(50, 50), BackColor = Color.FromArgb(220, 235, 252), ForeColor = Color.FromArgb(31, 92, 176), Font = new Font("Segoe UI", 16f, FontStyle.Bold), TextAlign = ContentAlignment.MiddleCenter };
      var h = new Label { Text = heading, AutoSize = true, Font = new Font("Segoe UI", 12.5f, FontStyle.Bold), ForeColor = Color.FromArgb(19, 41, 73), Location = new Point(104, 22) };
      var d = new Label { Text = detail, Location = new Point(104, 52), Size = new Size(525, 26), Font = new Font("Segoe UI", 9.5f), ForeColor = Muted };
      card.Controls.AddRange(new Control[] { badge, h, d });
      return card;
   }

   private static Button CreatePrimaryButton(string text, Size size)
   {
      var button = new Button { Text = text, Size = size, BackColor = Blue, ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), Cursor = Cursors.Hand, UseVisualStyleBackColor = false };
      button.FlatAppearance.BorderSize = 0;
      button.FlatAppearance.MouseOverBackColor = Color.FromArgb(18, 94, 157);
      button.FlatAppearance.MouseDownBackColor = Color.FromArgb(15, 79, 133);
      return button;
   }

   private static Button CreateSecondaryButton(string text, Size size)
   {
      var button = new Button { Text = text, Size = size, BackColor = Color.White, ForeColor = Color.FromArgb(35, 49, 66), FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), Cursor = Cursors.Hand, UseVisualStyleBackColor = false };
      button.FlatAppearance.BorderColor = Color.FromArgb(190, 200, 211);
      button.FlatAppearance.BorderSize = 1;
      button.FlatAppearance.MouseOverBackColor = Color.FromArgb(246, 248, 250);
      return button;
   }

   /// <summary>
   /// On success the flag is set and UpdateState disables the passcode input before the information
   /// box appears. On failure the message from Register is shown with a hint, and the passcode is
   /// refocused and fully selected so a new paste replaces it.
   /// </summary>
   private void RegisterClicked(object? sender, EventArgs e)
   {
      if (_license.Register(_passcode.Text, out var message))
      {
         RegistrationChanged = true;
         UpdateState();
         MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
         return;
      }
      MessageBox.Show(this, message + "\n\nUse the passcode generated for the Installation ID shown above.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
      _passcode.Focus();
      _passcode.SelectAll();
   }

   /// <summary>
   /// Both branches set every status property, so the display does not depend on its previous
   /// state. Once registered, the passcode box and button stay disabled and the button turns grey.
   /// </summary>
   private void UpdateState()
   {
      if (_license.Registered)
      {
         _statusIcon.Text = "✓"; _statusIcon.BackColor = Green;
         _statusTitle.Text = "Registered"; _statusTitle.ForeColor = Green;
         _statusDetail.Text = "This copy is activated on this computer.";
      }
      else
      {
         _statusIcon.Text = "!"; _statusIcon.BackColor = Amber;
         _statusTitle.Text = "Evaluation version"; _statusTitle.ForeColor = Color.FromArgb(26, 48, 76);
         _statusDetail.Text = "This copy is not yet registered. Complete the three steps below to activate the software.";
      }
      _passcode.Enabled = !_license.Registered;
      _registerButton.Enabled = !_license.Registered;
      _registerButton.Text = _license.Registered ? "Software Registered" : "Register Software";
      _registerButton.BackColor = _license.Registered ? Color.FromArgb(142, 154, 166) : Blue;
   }

   private static void OpenUrl(string url)
   {
      // UseShellExecute is needed for a URL to open in the default browser on .NET Core, where it
      // defaults to false. Any exception is swallowed.
      try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); } catch { }
   }

   /// <summary>
   /// DoubleBuffered reduces flicker, and ResizeRedraw forces a full repaint so the border follows
   /// the new size.
   /// </summary>
   private sealed class RoundedPanel : Panel
   {
      public int CornerRadius { get; set; } = 10;
      public Color BorderColor { get; set; } = Color.LightGray;
      public RoundedPanel() { DoubleBuffered = true; ResizeRedraw = true; }
      protected override void OnPaint(PaintEventArgs e)
      {
         base.OnPaint(e);
         e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
         // The outline uses Width-1 and Height-1 so the one-pixel right and bottom strokes fall
         // inside the client area rather than on the clipped edge.
         using var path = RoundedRect(new Rectangle(0, 0, Width - 1, Height - 1), CornerRadius);
         using var pen = new Pen(BorderColor);
         e.Graphics.DrawPath(pen, path);
      }
      protected override void OnResize(EventArgs e)
      {
         base.OnResize(e);
         using var path = RoundedRect(new Rectangle(0, 0, Width, Height), CornerRadius);
         Region = new Region(path);
      }
      /// <summary>
      /// Traces the corners clockwise: top-left from 180°, top-right from 270°, bottom-right from
      /// 0°, bottom-left from 90°, each sweeping 90°. CloseFigure then draws the left edge. For an
      /// 848x84 panel with radius 10, the arc squares sit at (0,0), (828,0), (828,64) and (0,64).
      /// </summary>
      private static System.Drawing.Drawing2D.GraphicsPath RoundedRect(Rectangle bounds, int radius)
      {
         // Each arc square is the corner diameter, twice CornerRadius. For example, a
         // radius of 10 gives 20x20 arcs. The minimum of 2 keeps each arc rectangle non-empty even
         // for a radius of 0.
         int diameter = Math.Max(2, radius * 2);
         var path = new System.Drawing.Drawing2D.GraphicsPath();
         var rect = new Rectangle(bounds.Location, new Size(diameter, diameter));
         path.AddArc(rect, 180, 90);
         // One rectangle is moved in place, so the order matters: the Y set for bottom-right
         // carries over to bottom-left, which only resets X.
         rect.X = bounds.Right - diameter; path.AddArc(rect, 270, 90);
         rect.Y = bounds.Bottom - diameter; path.AddArc(rect, 0, 90);
         rect.X = bounds.Left; path.AddArc(rect, 90, 90);
         path.CloseFigure();
         return path;
      }
   }
}
