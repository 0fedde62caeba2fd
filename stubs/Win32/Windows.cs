// Stand-in for the window manager behind user32 on this machine: tells the native stand-in
// (win32.c) how FindWindow finds an open form by its exact title and how SendMessage reaches a
// control's WndProc on the control's thread. The host, and the tests, register it at start.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Win32
{
    public static class Windows
    {
        private delegate IntPtr FindProc([MarshalAs(UnmanagedType.LPWStr)] string title);
        private delegate IntPtr SendProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private static readonly FindProc find = Find;
        private static readonly SendProc send = Send;
        private static readonly MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

        [DllImport("user32.dll")]
        private static extern void RegisterWindowProcs(FindProc find, SendProc send);

        // Mono loads libUser32.so apart from libuser32.so, each with procs of its own.
        [DllImport("User32.dll", EntryPoint = "RegisterWindowProcs")]
        private static extern void RegisterUser32WindowProcs(FindProc find, SendProc send);

        public static void Register()
        {
            RegisterWindowProcs(find, send);
            RegisterUser32WindowProcs(find, send);
        }

        private static IntPtr Find(string title)
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form.Text == title)
                {
                    return form.Handle;
                }
            }
            return IntPtr.Zero;
        }

        private static IntPtr Send(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
            {
                return IntPtr.Zero;
            }
            Func<IntPtr> call = () =>
            {
                object[] args = { Message.Create(hWnd, msg, wParam, lParam) };
                wndProc.Invoke(control, args);
                return ((Message)args[0]).Result;
            };
            return control.InvokeRequired ? (IntPtr)control.Invoke(call) : call();
        }
    }
}
