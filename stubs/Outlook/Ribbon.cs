// The host's part of Office's ribbon: controls built from the add-in's ribbon XML, with the
// callbacks it names found on the ribbon object, as Office finds them.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Outlook
{
    public class Ribbon : IRibbonUI
    {
        private class Control : IRibbonControl
        {
            public object Context { get; set; }
        }

        private readonly IRibbonExtensibility addIn;
        private readonly XElement customUI;

        public Ribbon(IRibbonExtensibility addIn, string ribbonID)
        {
            this.addIn = addIn;
            customUI = XElement.Parse(addIn.GetCustomUI(ribbonID));
            Call((string)customUI.Attribute("onLoad"), this);
        }

        // A callback that throws gives nothing, as in Office.
        private object Call(string callback, object argument)
        {
            try
            {
                return callback == null ? null : addIn.GetType().GetMethod(callback).Invoke(addIn, new[] { argument });
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string GroupLabel()
        {
            return Elements("group").Select(group => Call((string)group.Attribute("getLabel"), new Control()) as string).FirstOrDefault();
        }

        // The buttons, each clicked with the context of the moment; after clicks, done.
        public ToolStripItem[] Buttons<T>(Func<object> context, Action done) where T : ToolStripItem, new()
        {
            return Elements("button").Select(button =>
            {
                var item = new T
                {
                    Text = Call((string)button.Attribute("getLabel"), new Control()) as string,
                    Image = Call((string)button.Attribute("getImage"), new Control()) as Image
                };
                item.Click += (sender, e) =>
                {
                    Call((string)button.Attribute("onAction"), new Control { Context = context() });
                    done();
                };
                return (ToolStripItem)item;
            }).ToArray();
        }

        private System.Collections.Generic.IEnumerable<XElement> Elements(string name)
        {
            return customUI.Descendants().Where(element => element.Name.LocalName == name);
        }
    }
}
