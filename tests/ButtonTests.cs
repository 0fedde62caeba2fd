using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Xunit;
using YunKu;

namespace YunKuAddInOutlook.Tests
{
    // The buttons as the host joins them: the window procs registered, the client's window open,
    // a new mail in the active inspector, and a person at the dialogs.
    public class ButtonTests : IDisposable
    {
        private class Control : IRibbonControl
        {
            public object Context { get; set; }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this folder exists when the
        /// client's library is made under it.
        /// </summary>
        private readonly string dir = AddIn.Install(1);
        private readonly ClientForm client;
        private readonly Person person = new Person();
        private readonly MailItem mail = new MailItem();

        public ButtonTests()
        {
            Win32.Windows.Register();
            client = new ClientForm(Path.Combine(dir, "library"));
            client.Show();
            AddIn.Outlook.Inspector = mail.GetInspector;
        }

        public void Dispose()
        {
            client.Close();
            person.Dispose();
        }

        private string WriteFile(string name, int size)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        [Fact]
        public void SaveToYunKuPutsTheSelectedAttachmentsInTheLibrary()
        {
            var received = new MailItem();
            received.Attachments.Add(WriteFile("a.txt", 3), OlAttachmentType.olFileAttachment, 1, "a.txt");
            received.Attachments.Add(WriteFile("b.txt", 5), OlAttachmentType.olFileAttachment, 1, "b.txt");
            // The sizes 3 and 5 tell the two copies apart, so the asserts show each attachment
            // reached the library whole.
            AddIn.Load(dir).OnSaveToYunKu(new Control { Context = new AttachmentSelection(received.Attachments) });
            Assert.Equal(3, new FileInfo(Path.Combine(client.Library, "a.txt")).Length);
            Assert.Equal(5, new FileInfo(Path.Combine(client.Library, "b.txt")).Length);
        }

        [Fact]
        public void SelectFileFromLibraryPastesTheLinks()
        {
            string plan = Path.Combine(client.Library, "plan.txt");
            File.WriteAllText(plan, "plan");
            person.Picks.Enqueue(plan);
            AddIn.Load(dir).OnYKSelectFileButton(new Control { Context = mail.GetInspector });
            // This is the anchor ClientForm puts on the clipboard for mode 1, the file URI of
            // plan.txt as href and plan.txt as text; finding it in HTMLBody shows the link reached
            // the mail.
            Assert.Contains("<a href=\"" + new Uri(plan).AbsoluteUri + "\">plan.txt</a>", mail.HTMLBody);
        }

        [Fact]
        public void DropFileHandsTheClientTheExactPaths()
        {
            // A space and non-ASCII characters check that the paths come back exactly after
            // ClientForm.ReadDropFiles reads the block; the files need not exist.
            var paths = new ArrayList { "/tmp/a b.txt", "/tmp/云库/文件ä.txt" };
            Assert.True(ControlRibbon.DropFile(client.Handle, paths));
            Assert.Equal(paths.Cast<string>(), client.Dropped);
        }

        [Theory]
        [InlineData(1000, "Yes", true)]
        [InlineData(1048577, "No", true)]
        [InlineData(1048577, "Yes", false)]
        public void SelectFileFromDiskAttachesOrUploadsWhenOverTheLimit(int size, string answer, bool attached)
        {
            var ribbon = AddIn.Load(dir, "config.json", "{\"client_setting\": {\"outlook_filesize\": 1}}");
            person.Answer = answer;
            person.Picks.Enqueue(WriteFile("big.bin", size));
            ribbon.OnYKSelectDiskFileButton(new Control { Context = mail.GetInspector });
            // With outlook_filesize 1 the expected limit is 1048576 bytes: 1000 bytes gives no
            // message and is attached, 1048577 gives the size message, after which No still
            // attaches it and Yes puts it in the library with a link in the body instead.
            Assert.Equal(size > 1048576 ? new[] { ribbon.ykGetString("文件大小提示") } : new string[0], person.Messages);
            Assert.Equal(attached, mail.Attachments.Any(attachment => attachment.FileName == "big.bin"));
            Assert.Equal(!attached, mail.HTMLBody.Contains(">big.bin</a>"));
            Assert.Equal(!attached, File.Exists(Path.Combine(client.Library, "big.bin")));
        }

        // The processes whose command line holds the given text.
        private static int[] Started(string commandLine)
        {
            // Reads the cmdline of each numeric /proc entry, whose arguments are separated by null
            // characters; a process that ends or can't be read is skipped.
            return Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(pid => pid.All(char.IsDigit)).Where(pid =>
            {
                try
                {
                    return File.ReadAllText("/proc/" + pid + "/cmdline").Contains(commandLine);
                }
                catch (Exception)
                {
                    return false;
                }
            }).Select(int.Parse).ToArray();
        }

        [Fact]
        public void WithoutTheClientYesStartsItOrSaysItIsNotInstalled()
        {
            client.Close();
            var ribbon = AddIn.Load(dir);
            ribbon.OnYKSelectFileButton(new Control { Context = mail.GetInspector });
            Assert.Equal(new[] { ribbon.ykGetString("未启动") }, person.Messages);
            // Matches a command line whose program ends with the folder's name, a backslash and
            // YunKu.exe, followed by the argument autorun.
            string autorun = Path.GetFileName(dir) + "\\YunKu.exe\0autorun";
            // Polls at most 50 times 100 ms, about 5 seconds, for the client to appear.
            for (int i = 0; i < 50 && Started(autorun).Length == 0; i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.Single(Started(autorun));
            Process.GetProcessById(Started(autorun)[0]).Kill();
            // With that process killed and the executable gone, the second click is expected to
            // give 未启动 and then 未安装.
            File.Delete(Path.Combine(dir, "YunKu.exe"));
            ribbon.OnYKSelectFileButton(new Control { Context = mail.GetInspector });
            Assert.Equal(new[] { ribbon.ykGetString("未启动"), ribbon.ykGetString("未启动"), ribbon.ykGetString("未安装") }, person.Messages);
        }

        [Fact]
        public void DuringATransferEveryButtonWarnsAndSendsNothing()
        {
            var received = new MailItem();
            received.Attachments.Add(WriteFile("a.txt", 3), OlAttachmentType.olFileAttachment, 1, "a.txt");
            var ribbon = AddIn.Load(dir);
            // Set directly to stand for a transfer in progress; each of the three buttons is then
            // expected to give only the 正在传输 message and to hand the client nothing.
            ribbon.m_bShowForm = true;
            person.Answer = "OK";
            ribbon.OnSaveToYunKu(new Control { Context = new AttachmentSelection(received.Attachments) });
            ribbon.OnYKSelectFileButton(new Control { Context = mail.GetInspector });
            ribbon.OnYKSelectDiskFileButton(new Control { Context = mail.GetInspector });
            Assert.Equal(Enumerable.Repeat(ribbon.ykGetString("正在传输"), 3), person.Messages);
            Assert.Empty(client.Dropped);
            Assert.Empty(Directory.GetFiles(client.Library));
        }

        [Fact]
        public void SendArrayIsTrueOnlyWhenTheClientFinished()
        {
            var ribbon = AddIn.Load(dir);
            Assert.True(ribbon.sendArray(new ArrayList { WriteFile("c.txt", 4) }));
            Assert.True(File.Exists(Path.Combine(client.Library, "c.txt")));
            // With the client closed and the answer No, the same call is expected to return false.
            client.Close();
            person.Answer = "No";
            Assert.False(ribbon.sendArray(new ArrayList { WriteFile("d.txt", 4) }));
        }
    }
}
