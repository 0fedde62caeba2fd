/*
 * Checks addItem on a mail made current through the inspector: the first call must write the
 * m_strTitle table holding its row, and the second must add its row to that table rather than
 * start a new one.
 */
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace YunKuAddInOutlook.Tests
{
    public class MailTests
    {
        [Fact]
        public void AddItemWritesTheLinkTableAtTheCursorThenAddsRows()
        {
            var ribbon = AddIn.Load(AddIn.Install(1));
            var mail = new MailItem { HTMLBody = "<html><body><p>Hello</p></body></html>" };
            AddIn.Outlook.Inspector = mail.GetInspector;
            ribbon.m_strTitle = "<table class=\"gk-outlook-link-table\"><tr><th>Links</th></tr></table>";

            Assert.True(ribbon.addItem("<tr><td>a.txt</td></tr>"));
            // Expected: the table follows the Hello paragraph before </body>, and the a.txt row
            // sits after the header row inside it.
            Assert.Equal("<html><body><p>Hello</p><table class=\"gk-outlook-link-table\"><tr><th>Links</th></tr><tr><td>a.txt</td></tr></table></body></html>", mail.HTMLBody);
            ribbon.addItem("<tr><td>b.txt</td></tr>");
            Assert.Equal("<html><body><p>Hello</p><table class=\"gk-outlook-link-table\"><tr><th>Links</th></tr><tr><td>a.txt</td></tr><tr><td>b.txt</td></tr></table></body></html>", mail.HTMLBody);
        }
    }
}
