/*
 * Clears dialogs during tests by polling open forms every 200 ms and driving their controls
 * through private fields. The Windows Forms timer ticks through the message loop, which a modal
 * dialog keeps pumping, so Act runs while the tested call is blocked in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace YunKuAddInOutlook.Tests
{
    // Answers the dialogs that open on this thread as a person would: a message box with the
    // button named Answer, a file dialog with the next of Picks typed in and opened.
    internal sealed class Person : IDisposable
    {
        /// <summary>
        /// Text of each message box answered, in the order they were seen.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        public readonly Queue<string> Picks = new Queue<string>();
        public string Answer = "Yes";
        private readonly Timer timer = new Timer { Interval = 200 };

        public Person()
        {
            timer.Tick += Act;
            timer.Start();
        }

        private void Act(object sender, EventArgs e)
        {
            // Copied with ToArray because clicking a button can close a form and change OpenForms
            // while it is being walked.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (form.GetType().Name == "MessageBoxForm")
                {
                    Messages.Add((string)Field(form.GetType(), form, "msgbox_text"));
                    // First throws if no button's text equals Answer, so Answer must match a
                    // button caption exactly.
                    Controls(form).OfType<Button>().First(button => button.Text == Answer).PerformClick();
                }
                else if (form.GetType().Name == "DialogForm" && Picks.Count > 0)
                {
                    object dialog = Field(form.GetType(), form, "owner");
                    ((ComboBox)Field(typeof(FileDialog), dialog, "fileNameComboBox")).Text = Picks.Dequeue();
                    ((Button)Field(typeof(FileDialog), dialog, "openSaveButton")).PerformClick();
                }
            }
        }

        private static object Field(Type type, object instance, string name)
        {
            return type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(instance);
        }

        private static IEnumerable<Control> Controls(Control parent)
        {
            // Depth first: each child, then all its descendants, so buttons nested in panels are
            // found too.
            return parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Controls(child)));
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
