namespace EstatePlanningCalculatorPro;

internal static class Program
{
   /// <summary>
   /// Shows the activation dialog modally, as its owner would, and then reports whether this
   /// showing activated the copy.
   /// </summary>
   [STAThread]
   private static void Main()
   {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      using var form = new RegistrationForm(new LicenseManager());
      form.ShowDialog();
      Console.WriteLine($"RegistrationChanged: {form.RegistrationChanged}");
   }
}
