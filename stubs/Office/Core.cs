// Stand-in for Office's interop assembly (office.dll, Microsoft.Office.Core): the ribbon interfaces the add-in uses.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
    }

    public interface IRibbonControl
    {
        object Context { get; }
    }
}
