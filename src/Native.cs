using System;

namespace QnAx
{
    public static class Native
    {
        // A top level window as listed over EnumWindows, as opposed to one seen over UIA.
        public class Win
        {
            public IntPtr Hwnd;
            public string Title = "";
        }
    }
}
