// Outlook's explorer, as the host stand-in shows it: one received mail, its attachments, and the
// add-in's buttons in the attachments' context menu.
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace Outlook
{
    public class ExplorerForm : Form
    {
        public ExplorerForm(IRibbonExtensibility addIn, MailItem received)
        {
            Text = "Inbox - Outlook";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(0, 0);
            Size = new Size(420, 500);
            var attachments = new ListBox { Dock = DockStyle.Fill, SelectionMode = SelectionMode.MultiExtended, DisplayMember = "FileName" };
            attachments.Items.AddRange(received.Attachments.ToArray());
            var menu = new ContextMenuStrip();
            menu.Items.AddRange(new Ribbon(addIn, "Microsoft.Outlook.Explorer").Buttons<ToolStripMenuItem>(
                () => new AttachmentSelection(attachments.SelectedItems.Cast<Attachment>().ToList()), () => { }));
            attachments.ContextMenuStrip = menu;
            Controls.Add(attachments);
            Controls.Add(new Label { Dock = DockStyle.Top, Height = 60, Text = "From: YunKu\r\nSubject: Files for you\r\n\r\nAttachments (right-click):" });
        }
    }
}
