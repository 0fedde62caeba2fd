// Outlook's inspector for a new mail, as the host stand-in shows it: the add-in's compose group,
// the mail's HTML body and its attachments, shown again after each action.
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace Outlook
{
    public class ComposeForm : Form
    {
        private readonly MailItem mail;
        private readonly TextBox body = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };
        private readonly ListBox attachments = new ListBox { Dock = DockStyle.Bottom, Height = 80 };

        public ComposeForm(IRibbonExtensibility addIn, MailItem mail)
        {
            this.mail = mail;
            Text = "Untitled - Message (HTML)";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(430, 0);
            Size = new Size(560, 500);
            var ribbon = new Ribbon(addIn, "Microsoft.Outlook.Mail.Compose");
            var group = new ToolStrip { Dock = DockStyle.Top };
            group.Items.Add(new ToolStripLabel(ribbon.GroupLabel()));
            group.Items.AddRange(ribbon.Buttons<ToolStripButton>(() => mail.GetInspector, ShowMail));
            Controls.Add(body);
            Controls.Add(attachments);
            Controls.Add(group);
            ShowMail();
        }

        private void ShowMail()
        {
            body.Text = mail.HTMLBody;
            attachments.Items.Clear();
            attachments.Items.AddRange(mail.Attachments.Select(attachment => (object)attachment.FileName).ToArray());
        }
    }
}
