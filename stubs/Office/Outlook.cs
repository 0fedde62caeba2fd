// Stand-in for Office's interop assembly Microsoft.Office.Interop.Outlook: an in-memory mail with
// its HTML body, its attachments and its inspector, only the members the add-in calls.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlAttachmentType
    {
        olFileAttachment = 1
    }

    public class Application
    {
        public Inspector Inspector;

        public Inspector ActiveInspector()
        {
            return Inspector;
        }
    }

    public class Inspector
    {
        public object CurrentItem { get; set; }
        public object WordEditor { get; set; }
    }

    public class MailItem
    {
        public string HTMLBody { get; set; } = "<html><body></body></html>";
        public Attachments Attachments { get; } = new Attachments();
        public Inspector GetInspector { get; }

        public MailItem()
        {
            GetInspector = new Inspector { CurrentItem = this };
            GetInspector.WordEditor = new Word.Document(this);
        }
    }

    public class Attachment
    {
        public string PathName { get; set; }
        public string FileName { get; set; }

        public void SaveAsFile(string Path)
        {
            File.Copy(PathName, Path, true);
        }
    }

    public class Attachments : List<Attachment>
    {
        /// <summary>
        /// Type, Position and DisplayName are ignored and only the source path is kept, where
        /// Outlook uses them for the attachment's kind, place and name and stores the file's
        /// content.
        /// </summary>
        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            var attachment = new Attachment { PathName = (string)Source, FileName = System.IO.Path.GetFileName((string)Source) };
            Add(attachment);
            return attachment;
        }
    }

    public class AttachmentSelection : IEnumerable
    {
        private readonly IEnumerable<Attachment> attachments;

        public AttachmentSelection(IEnumerable<Attachment> selected)
        {
            attachments = selected;
        }

        public IEnumerator GetEnumerator()
        {
            return attachments.GetEnumerator();
        }
    }
}
