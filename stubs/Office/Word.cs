// Stand-in for Office's interop assembly Microsoft.Office.Interop.Word: a mail's Word editor whose
// insertion point is the end of the mail's HTML body, only the members the add-in calls.
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Word
{
    public class Document
    {
        public Application Application { get; }
        public Hyperlinks Hyperlinks { get; }

        public Document(Outlook.MailItem mail)
        {
            Application = new Application { Selection = new Selection(mail) };
            Hyperlinks = new Hyperlinks();
        }
    }

    public class Application
    {
        public Selection Selection { get; set; }
    }

    public class Range
    {
        public Selection Selection;
    }

    public class Selection
    {
        private readonly Outlook.MailItem mail;

        public Selection(Outlook.MailItem mail)
        {
            this.mail = mail;
        }

        public Range Range
        {
            get { return new Range { Selection = this }; }
        }

        public void Insert(string html)
        {
            string body = mail.HTMLBody ?? "";
            int end = body.LastIndexOf("</body>");
            mail.HTMLBody = body.Insert(end == -1 ? body.Length : end, html);
        }

        public void Paste()
        {
            string html = Clipboard.GetData(DataFormats.Html) as string ?? "";
            int start = html.IndexOf("<!--StartFragment-->");
            int end = html.IndexOf("<!--EndFragment-->");
            if (start != -1 && end > start)
            {
                html = html.Substring(start + "<!--StartFragment-->".Length, end - start - "<!--StartFragment-->".Length);
            }
            Insert(html);
        }
    }

    public class Hyperlinks
    {
        /// <summary>
        /// The link always goes at the end of the body here, and SubAddress, ScreenTip and Target
        /// are ignored, where Word puts it at the anchor range and uses them.
        /// </summary>
        public void Add(object Anchor, ref object Address, ref object SubAddress, ref object ScreenTip, ref object TextToDisplay, ref object Target)
        {
            string text = TextToDisplay as string ?? (string)Address;
            ((Range)Anchor).Selection.Insert("<a href=\"" + Address + "\">" + text + "</a>");
        }
    }
}
