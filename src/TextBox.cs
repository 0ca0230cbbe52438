namespace EstatePlanningCalculatorPro;

/// <summary>
/// The TextBox of .NET Framework 4.8 and of Mono has no PlaceholderText. This one, in the form's own
/// namespace, is the TextBox the form creates, so the passcode box shows its hint in grey while it
/// is empty.
/// </summary>
internal sealed class TextBox : System.Windows.Forms.TextBox
{
   private const int WmPaint = 0x000F;

   public string PlaceholderText { get; set; } = "";

   /// <summary>
   /// Mono's TextBox raises no OnPaint, so the hint is drawn over what WM_PAINT has painted.
   /// </summary>
   protected override void WndProc(ref Message m)
   {
      base.WndProc(ref m);
      if (m.Msg != WmPaint || TextLength > 0 || PlaceholderText.Length == 0) return;
      using var graphics = CreateGraphics();
      TextRenderer.DrawText(graphics, PlaceholderText, Font, ClientRectangle, SystemColors.GrayText, BackColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
   }
}
