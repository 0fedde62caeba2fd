// Stand-in for the YunKu desktop client: a window titled exactly 云库客户端 with a library folder of
// its own. It keeps the paths of each WM_DROPFILES block; on message 0x6BD (wParam the mode,
// lParam the add-in's form) it does the mode's work once that form is up: 1 the user picks
// library files, 2 the dropped files are copied into the library, 3 they are copied and linked.
// Links go on the clipboard as HTML; then it answers the form with 1, or 0 when the user cancelled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace YunKu
{
    public class ClientForm : Form
    {
        public readonly string Library;
        private readonly ListBox log = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true };
        private readonly Timer waitForForm = new Timer { Interval = 100 };
        public string[] Dropped { get; private set; } = new string[0];
        private int mode;
        private IntPtr answerTo;

        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        public ClientForm(string library)
        {
            Library = library;
            Directory.CreateDirectory(library);
            Text = "云库客户端";
            Width = 420;
            Height = 300;
            Controls.Add(log);
            log.Items.Add("Library: " + library);
            waitForForm.Tick += DoModeWork;
        }

        [STAThread]
        private static void Main(string[] args)
        {
            Application.Run(new ClientForm(Path.Combine(Path.GetTempPath(), "YunKuLibrary")));
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x0233)
            {
                Dropped = ReadDropFiles(m.WParam);
                log.Items.AddRange(Dropped.Select(path => "Dropped: " + path).ToArray());
                return;
            }
            if (m.Msg == 0x6BD)
            {
                mode = m.WParam.ToInt32();
                answerTo = m.LParam;
                log.Items.Add("Mode " + mode);
                waitForForm.Start();
                return;
            }
            base.WndProc(ref m);
        }

        // DROPFILES: pFiles (offset of the paths) at 0, fWide at 16; the paths each end with a null, an empty one ends the list.
        private static string[] ReadDropFiles(IntPtr block)
        {
            bool wide = Marshal.ReadInt32(block, 16) != 0;
            var paths = new List<string>();
            for (IntPtr next = block + Marshal.ReadInt32(block); ;)
            {
                string path = wide ? Marshal.PtrToStringUni(next) : Marshal.PtrToStringAnsi(next);
                if (path.Length == 0)
                {
                    return paths.ToArray();
                }
                paths.Add(path);
                next += wide ? (path.Length + 1) * 2 : System.Text.Encoding.Default.GetByteCount(path) + 1;
            }
        }

        private void DoModeWork(object sender, EventArgs e)
        {
            var form = Control.FromHandle(answerTo);
            if (form == null || !form.Visible)
            {
                return;
            }
            waitForForm.Stop();
            string[] files = mode == 1 ? Pick() : Dropped.Select(CopyToLibrary).ToArray();
            if (files != null && mode != 2)
            {
                Clipboard.SetData(DataFormats.Html, string.Concat(files.Select(file => "<a href=\"" + new Uri(file).AbsoluteUri + "\">" + FileName(file) + "</a><br>")));
            }
            log.Items.Add("Answered " + (files == null ? 0 : 1));
            SendMessage(answerTo, 0x6BD, files == null ? 0 : 1, 0);
        }

        private string[] Pick()
        {
            using (var dialog = new OpenFileDialog { InitialDirectory = Library, Multiselect = true })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileNames : null;
            }
        }

        private string CopyToLibrary(string path)
        {
            string copy = Path.Combine(Library, FileName(path));
            File.Copy(path, copy, true);
            log.Items.Add("Copied: " + copy);
            return copy;
        }

        private static string FileName(string path)
        {
            return path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }
    }
}
