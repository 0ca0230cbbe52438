using System.Security.Cryptography;
using System.Text;

namespace EstatePlanningCalculatorPro;

/// <summary>
/// Holds this computer's Installation ID and the activation state. A passcode is valid only for the
/// Installation ID it was issued for, so a stored passcode copied to another computer, or edited,
/// leaves that copy unregistered.
/// </summary>
internal sealed class LicenseManager
{
   // The alphabet leaves out I, O, 0 and 1 so that an ID or passcode read aloud or typed by hand is
   // not mistaken. It has 32 letters, so a byte modulo 32 picks each of them equally often.
   private const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
   private const string Prefix = "EPC1";
   private static readonly byte[] ProductKey = Convert.FromBase64String("3d/sVirsRcDlx/3lQ9UzRl6GWEKaNLlhjbCxZlH47CY=");
   private static string ActivationPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EstatePlanningCalculatorPro", "activation.txt");

   public string InstallationId { get; }
   public bool Registered { get; private set; }

   /// <summary>
   /// Derives the Installation ID from the computer's name, so it is the same on every start here,
   /// and checks the passcode stored by an earlier activation, if any.
   /// </summary>
   public LicenseManager()
   {
      using var sha = SHA256.Create();
      var id = ToAlphabet(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant())), 16);
      InstallationId = string.Join("-", id.Substring(0, 4), id.Substring(4, 4), id.Substring(8, 4), id.Substring(12, 4));
      Registered = File.Exists(ActivationPath) && IsValid(File.ReadAllText(ActivationPath).Trim());
   }

   /// <summary>
   /// Upper-cases the text and drops spaces and dashes. When what is left is the prefix and 20
   /// characters, it returns the 25-character form "EPC1-" + those 20; otherwise the normalized
   /// text, so that partial typing is left alone.
   /// </summary>
   public static string FormatPasscode(string text)
   {
      var normalized = text.ToUpperInvariant().Replace(" ", "").Replace("-", "");
      return normalized.Length == Prefix.Length + 20 && normalized.StartsWith(Prefix, StringComparison.Ordinal)
         ? Prefix + "-" + normalized.Substring(Prefix.Length)
         : normalized;
   }

   /// <summary>
   /// Stores a passcode that is valid for this Installation ID, so the next start is registered
   /// too. The message says why a passcode is refused; the dialog adds its own hint line.
   /// </summary>
   public bool Register(string passcode, out string message)
   {
      var formatted = FormatPasscode(passcode);
      if (formatted.Length == 0)
      {
         message = "Please enter the passcode.";
         return false;
      }
      if (!IsValid(formatted))
      {
         message = "This passcode is not valid for this computer's Installation ID.";
         return false;
      }
      Directory.CreateDirectory(Path.GetDirectoryName(ActivationPath)!);
      File.WriteAllText(ActivationPath, formatted);
      Registered = true;
      message = "Thank you for registering Estate Planning Calculator Pro.";
      return true;
   }

   /// <summary>
   /// A passcode is the prefix and the first 20 characters of the keyed hash of the Installation
   /// ID under the product key, so only the holder of that key can issue one.
   /// </summary>
   private bool IsValid(string passcode)
   {
      using var hmac = new HMACSHA256(ProductKey);
      return passcode == Prefix + "-" + ToAlphabet(hmac.ComputeHash(Encoding.UTF8.GetBytes(InstallationId)), 20);
   }

   private static string ToAlphabet(byte[] bytes, int length)
   {
      var text = new StringBuilder(length);
      for (var i = 0; i < length; i++) text.Append(Alphabet[bytes[i] % Alphabet.Length]);
      return text.ToString();
   }
}
