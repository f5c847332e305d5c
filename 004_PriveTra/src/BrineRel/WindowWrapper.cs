/*
 * Wraps a raw window handle as IWin32Window, so WinForms calls that need an owner window can take
 * it.
 */
using System;
using System.Windows.Forms;

namespace BrineRel
{
    class WindowWrapper : IWin32Window
    {
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
