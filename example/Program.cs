/*
 * Plays a caller: puts windows on the stand-in desktop, reads them through StatusUia and builds a
 * Reception from Uia.TopWindows().
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using QnAx;

class Program
{
    static void Main()
    {
        // The root is one static tree shared by all callers. AddChild returns the new element, so
        // the chained call puts a child with handle 0 and automation id UIWindow_main under window
        // 10.
        var desk = AutomationElement.RootElement;
        desk.AddChild(10, 1, "", "Reception - Front desk", "", new Rect(100, 50, 800, 600))
            .AddChild(0, 1, "", "", "UIWindow_main", new Rect(110, 60, 200, 100));
        desk.AddChild(20, 2, "Notepad", "notes.txt", "", new Rect(0, 0, 400, 300));
        // Handle 30 has no element under the desktop, so FromHandle cannot find it. The other two
        // handles match elements added above.
        var ws = new List<Native.Win> {
            new Native.Win { Hwnd = new IntPtr(10), Title = "Reception - Front desk" },
            new Native.Win { Hwnd = new IntPtr(20), Title = "notes.txt" },
            new Native.Win { Hwnd = new IntPtr(30), Title = "not in UIA" } };

        var s = StatusUia.Read(ws, 5000);
        foreach (var w in ws) Console.WriteLine("class of " + w.Title + ": '" + s.ClassOf(w) + "'");
        Console.WriteLine("reception QtVisible: " + s.QtVisibleOf(new IntPtr(10)));
        int n;
        // UiaWindows answers with a bool and hands the count back through n.
        Console.WriteLine("top windows known: " + s.UiaWindows(out n) + ", count " + n);

        var rec = new Reception { Scale = 1.25, SummaryBox = new Rect(200, 400, 300, 80) };
        // Only the top window with handle 10 is kept; if none matched, Win would not be set here.
        foreach (var t in Uia.TopWindows()) if (t.Hwnd == new IntPtr(10)) rec.Win = t;
        Console.WriteLine("Rel of summary box: " + string.Join(",", rec.Rel(rec.SummaryBox)));
        Console.WriteLine("summary expanded: " + rec.SummaryExpanded);
    }
}
