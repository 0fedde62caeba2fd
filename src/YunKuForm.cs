using System.Windows.Forms;

namespace YunKuAddInOutlook
{
    // The modal form that waits for the client: the client answers it with message 0x6BD, wParam = the result.
    public class YunKuForm : Form
    {
        public int Ret;
        public void init(ControlRibbon controlRibbon)
        {
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x6BD)
            {
                Ret = m.WParam.ToInt32();
                Close();
                return;
            }
            base.WndProc(ref m);
        }
    }
}
