/*
 * Each test opens the dialog through Open, finds its controls by walking the tree with All, and
 * drives them with PerformClick or by setting Text, as a user would. Modal steps, a message box or
 * ShowDialog, block the calling test, so a WinForms timer started beforehand acts from inside that
 * modal loop and ends it.
 */
using Xunit;

namespace EstatePlanningCalculatorPro.Tests;

/// <summary>
/// The dialog's jobs, driven as the start joins it, and the license rules they rest on. Each test
/// gets its own application-data folder, so no run touches a real activation or another test's.
/// </summary>
public sealed class RegistrationTests
{
   /// <summary>
   /// It has the prefix and 20 characters of the alphabet, so formatting keeps it whole and only
   /// IsValid can refuse it.
   /// </summary>
   private const string WrongPasscode = "EPC1-ABCDEFGHJKMNPQRSTUVW";
   private readonly string _activationPath;

   public RegistrationTests()
   {
      // On Unix, ApplicationData resolves under XDG_CONFIG_HOME, so this must be set before the
      // path below or any LicenseManager reads it.
      Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
      _activationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EstatePlanningCalculatorPro", "activation.txt");
   }

   [Fact]
   public void OpeningAnUnregisteredCopyShowsEvaluationAndThisInstallationId()
   {
      using var form = Open();
      var id = new LicenseManager().InstallationId;
      // The classes are the alphabet without I, O, 0 and 1, in four groups of four.
      Assert.Matches("^[A-HJ-NP-Z2-9]{4}(-[A-HJ-NP-Z2-9]{4}){3}$", id);
      Assert.Contains(All(form).OfType<Label>(), label => label.Text == "Evaluation version");
      // The read-only box shows the ID; the passcode box is the editable one.
      Assert.Equal(id, All(form).OfType<TextBox>().Single(box => box.ReadOnly).Text);
   }

   [Fact]
   public void CopyIdPutsTheInstallationIdOnTheClipboardAndReadsCopiedForAWhile()
   {
      using var form = Open();
      var copy = All(form).OfType<Button>().Single(button => button.Text == "Copy ID");
      copy.PerformClick();
      Assert.Equal(new LicenseManager().InstallationId, Clipboard.GetText());
      Assert.Equal("Copied", copy.Text);
      var until = DateTime.Now.AddSeconds(3);
      while (copy.Text == "Copied" && DateTime.Now < until) Application.DoEvents();
      Assert.Equal("Copy ID", copy.Text);
   }

   [Fact]
   public void PasscodeBoxRewritesAFullPasscodeAndLeavesPartialTyping()
   {
      using var form = Open();
      var passcode = All(form).OfType<TextBox>().Single(box => !box.ReadOnly);
      // Normalized, this is "EPC1" plus 20 characters, 24 in all, so it gets the dash.
      passcode.Text = "epc1 abcd efgh jkmn pqrs tuvw";
      Assert.Equal(WrongPasscode, passcode.Text);
      // "EPC1AB" is only 6 characters, so the text stays as typed.
      passcode.Text = "EPC1-AB";
      Assert.Equal("EPC1-AB", passcode.Text);
   }

   [Theory]
   [InlineData("")]
   [InlineData(WrongPasscode)]
   public void RegisterRefusesAnEmptyOrWrongPasscodeWithAWarningAndStoresNothing(string text)
   {
      using var form = Open();
      var passcode = All(form).OfType<TextBox>().Single(box => !box.ReadOnly);
      passcode.Text = text;
      var register = All(form).OfType<Button>().Single(button => button.Text == "Register Software");
      string? warning = null;
      using var closer = new System.Windows.Forms.Timer { Interval = 100 };
      closer.Tick += (_, _) =>
      {
         // The only other open form is the message box the refusal shows.
         var box = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open != form);
         if (box == null) return;
         warning = box.Text;
         closer.Stop();
         box.Close();
      };
      closer.Start();
      register.PerformClick();
      Assert.Equal(form.Text, warning);
      Assert.False(form.RegistrationChanged);
      Assert.False(File.Exists(_activationPath));
      Assert.True(register.Enabled);
      // The refused text stays selected for retyping; an empty box gives zero.
      Assert.Equal(text.Length, passcode.SelectionLength);
   }

   [Fact]
   public void CloseEndsTheModalDialogUnchanged()
   {
      using var form = new RegistrationForm(new LicenseManager());
      using var clicker = new System.Windows.Forms.Timer { Interval = 100 };
      clicker.Tick += (_, _) => { clicker.Stop(); form.CancelButton.PerformClick(); };
      clicker.Start();
      Assert.Equal(DialogResult.Cancel, form.ShowDialog());
      Assert.False(form.RegistrationChanged);
   }

   [Fact]
   public void FormatPasscodeRewritesOnlyTheProductPrefix()
   {
      // A prefix other than EPC1 is only normalized, with no dash added.
      Assert.Equal("EPC2ABCDEFGHJKMNPQRSTUVW", LicenseManager.FormatPasscode("epc2-abcd efgh jkmn pqrs tuvw"));
   }

   [Fact]
   public void AStoredPasscodeNotValidForThisComputerLeavesTheCopyUnregistered()
   {
      Directory.CreateDirectory(Path.GetDirectoryName(_activationPath)!);
      File.WriteAllText(_activationPath, WrongPasscode);
      Assert.False(new LicenseManager().Registered);
   }

   private static RegistrationForm Open()
   {
      var form = new RegistrationForm(new LicenseManager());
      form.Show();
      return form;
   }

   /// <summary>
   /// Depth first, each control before its children.
   /// </summary>
   private static IEnumerable<Control> All(Control root) =>
      root.Controls.Cast<Control>().SelectMany(control => All(control).Prepend(control));
}
