// Part of the controller stand-in (stands in for the product's controller, which issues each
// account's client certificate; not product code).
using System;
using System.Diagnostics;
using System.IO;

namespace SoldeLor.Stubs.Controller
{
    /// <summary>
    /// Makes a self-signed client certificate with the openssl program, as a base64 PFX that opens
    /// with the given password (3DES/SHA1 protection, which Mono's PFX reader understands).
    /// Gives "" when openssl is missing or fails.
    /// </summary>
    public static class CertificateMaker
    {
        public static string Make(string subject, string pfxPassword)
        {
            var dir = Path.Combine(Path.GetTempPath(), "soldelor-cert-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var key = Path.Combine(dir, "k.pem");
                var crt = Path.Combine(dir, "c.pem");
                var pfx = Path.Combine(dir, "c.pfx");
                if (!OpenSsl($"req -x509 -newkey rsa:2048 -nodes -days 3650 -subj \"/CN={subject.Replace("\"", "")}\" -keyout \"{key}\" -out \"{crt}\"") ||
                    !OpenSsl($"pkcs12 -export -inkey \"{key}\" -in \"{crt}\" -out \"{pfx}\" -passout env:PFXPASS -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1", pfxPassword))
                    return "";

                return Convert.ToBase64String(File.ReadAllBytes(pfx));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("No certificate made: " + ex.Message);
                return "";
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }
        }

        private static bool OpenSsl(string arguments, string pfxPassword = null)
        {
            var info = new ProcessStartInfo("openssl", arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            if (pfxPassword != null)
                info.EnvironmentVariables["PFXPASS"] = pfxPassword;

            using (var p = Process.Start(info))
            {
                p.StandardOutput.ReadToEnd();
                var err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    Console.Error.WriteLine("openssl: " + err);
                return p.ExitCode == 0;
            }
        }
    }
}
