// Stand-in for Outlook, the add-in's host: it installs the add-in, loads it through ThisAddIn,
// builds its buttons from GetCustomUI's XML, and shows a received mail (its attachments are the
// files named on the command line) and a new mail. The YunKu client's window opens in this process.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using YunKuAddInOutlook;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace Outlook
{
    public static class Program
    {
        [DllImport("libc")]
        private static extern int symlink(string target, string linkPath);

        [STAThread]
        private static void Main(string[] args)
        {
            string addInFolder = AppDomain.CurrentDomain.BaseDirectory;
            Install(addInFolder);
            LinkWindowsNames(addInFolder);
            Win32.Windows.Register();
            new YunKu.ClientForm(Path.Combine(Path.GetTempPath(), "YunKuLibrary")) { StartPosition = FormStartPosition.Manual, Location = new Point(0, 520) }.Show();

            var received = new MailItem { HTMLBody = "<html><body><p>The files are attached.</p></body></html>" };
            foreach (string file in args)
            {
                received.Attachments.Add(Path.GetFullPath(file), OlAttachmentType.olFileAttachment, 1, file);
            }
            var mail = new MailItem();
            var ribbon = new ThisAddIn(new Application { Inspector = mail.GetInspector }).CreateRibbonExtensibilityObject();
            var explorer = new ExplorerForm(ribbon, received);
            new ComposeForm(ribbon, mail) { Owner = explorer }.Show();
            System.Windows.Forms.Application.Run(explorer);
        }

        // As the installer does: the add-in's manifest in the add-in folder.
        public static void Install(string addInFolder)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\Outlook\Addins\YunKuAddInOutlook"))
            {
                key.SetValue("Manifest", "file:///" + Path.Combine(Path.GetFullPath(addInFolder), "YunKuAddInOutlook.vsto"));
            }
        }

        // libgdiplus opens a path as it is given: a working folder of links named with the Windows form of each add-in file.
        public static void LinkWindowsNames(string addInFolder)
        {
            string work = Path.Combine(Path.GetTempPath(), "outlook-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            Directory.SetCurrentDirectory(work);
            foreach (string file in Directory.GetFiles(Path.GetFullPath(addInFolder), "*", SearchOption.AllDirectories))
            {
                symlink(file, Path.Combine(work, file.Replace('/', '\\')));
            }
        }
    }
}
