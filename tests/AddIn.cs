using System;
using System.IO;
using Microsoft.Win32;
using Xunit;
using Application = Microsoft.Office.Interop.Outlook.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace YunKuAddInOutlook.Tests
{
    // An add-in folder installed as the host installs it, the user's values as the client writes
    // them, and the add-in loaded as the host loads it.
    internal static class AddIn
    {
        public static readonly Application Outlook = new Application();

        public static string Install(int language)
        {
            string dir = Path.Combine(Path.GetTempPath(), "yk-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "config"));
            Directory.CreateDirectory(Path.Combine(dir, "image"));
            foreach (string image in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "image")))
            {
                File.Copy(image, Path.Combine(dir, "image", Path.GetFileName(image)));
            }
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "YunKu.exe"), Path.Combine(dir, "YunKu.exe"));
            global::Outlook.Program.Install(dir);
            using (var yunku = Registry.CurrentUser.CreateSubKey(@"Software\YunKu"))
            {
                // Stored as raw bytes, e.g. language 2 on a little-endian machine is 02 00 00 00.
                yunku.SetValue("Language", BitConverter.GetBytes(language), RegistryValueKind.Binary);
                yunku.SetValue("TempCache", Path.Combine(dir, "YunKu_Temp", "cache"));
            }
            return dir;
        }

        public static ControlRibbon Load(string dir, string file = null, string json = null)
        {
            if (file != null)
            {
                // With file null nothing is written, so Load sees only the empty config folder
                // Install made.
                File.WriteAllText(Path.Combine(dir, "config", file), json);
            }
            return (ControlRibbon)new ThisAddIn(Outlook).CreateRibbonExtensibilityObject();
        }
    }
}
