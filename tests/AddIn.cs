using System;
using System.IO;
using Microsoft.Win32;
using Xunit;
using YunKuAddInOutlook;
using Application = Microsoft.Office.Interop.Outlook.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace YunKuAddInOutlook.Tests
{
    // An add-in folder registered as the installer and the client register it, and the add-in loaded as Outlook loads it.
    internal static class AddIn
    {
        public static readonly Application Outlook = new Application();

        public static string Install(int language)
        {
            string dir = Path.Combine(Path.GetTempPath(), "yk-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "config"));
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\Outlook\Addins\YunKuAddInOutlook")
                .SetValue("Manifest", "file:///" + dir + "/YunKuAddInOutlook.vsto");
            using (var yunku = Registry.CurrentUser.CreateSubKey(@"Software\YunKu"))
            {
                yunku.SetValue("Language", BitConverter.GetBytes(language), RegistryValueKind.Binary);
                yunku.SetValue("TempCache", Path.Combine(dir, "YunKu_Temp"));
            }
            return dir;
        }

        public static ControlRibbon Load(string dir, string file = null, string json = null)
        {
            if (file != null)
            {
                File.WriteAllText(Path.Combine(dir, "config", file), json);
            }
            return (ControlRibbon)new ThisAddIn(Outlook).CreateRibbonExtensibilityObject();
        }
    }
}
