using Microsoft.Office.Core;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace YunKuAddInOutlook
{
    // The add-in's start: Outlook hands in its Application and asks for the ribbon.
    public partial class ThisAddIn
    {
        public Application Application;

        public ThisAddIn(Application application)
        {
            Application = application;
            Globals.ThisAddIn = this;
        }

        public IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new ControlRibbon();
        }
    }

    internal static class Globals
    {
        internal static ThisAddIn ThisAddIn;
    }
}
