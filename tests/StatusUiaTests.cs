// One class, so that tests sharing StatusUia's and the stand-in's static state never run at once.
// Each test uses its own window handles.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using QnAx;
using Xunit;

public class StatusUiaTests
{
    /// <summary>
    /// Elements added to this shared root are never removed, so every test also sees what earlier
    /// tests added.
    /// </summary>
    static readonly AutomationElement Desk = AutomationElement.RootElement;

    static AutomationElement Add(int h, string cls, string name)
    {
        // The handle doubles as the process id.
        return Desk.AddChild(h, h, cls, name, "", new Rect(0, 0, 100, 100));
    }

    static Native.Win Win(int h, string title) { return new Native.Win { Hwnd = new IntPtr(h), Title = title }; }

    static StatusUia Read(params Native.Win[] ws) { return StatusUia.Read(new List<Native.Win>(ws), 10000); }

    [Fact]
    public void ClassOfGivesEachListedWindowsClass()
    {
        Add(101, "Notepad", "a"); Add(102, "CabinetWClass", "b");
        var s = Read(Win(101, "a"), Win(102, "b"));
        Assert.Equal("Notepad", s.ClassOf(Win(101, "a")));
        Assert.Equal("CabinetWClass", s.ClassOf(Win(102, "b")));
    }

    [Fact]
    public void ReceptionWithUIWindowChildIsQtVisible()
    {
        // The child has handle 0 and automation id UIWindow1 under a Qt5QWindowIcon window, and
        // the test expects that to read as visible.
        Add(201, "Qt5QWindowIcon", "Reception").AddChild(0, 201, "", "", "UIWindow1", Rect.Empty);
        Assert.True(Read(Win(201, "Reception")).QtVisibleOf(new IntPtr(201)));
    }

    [Fact]
    public void UiaWindowsCountsTheDesktop()
    {
        Add(301, "X", "x");
        int n;
        Assert.True(Read(Win(301, "x")).UiaWindows(out n));
        // The expected count is read live from the desktop, because other tests add top-level
        // elements too.
        Assert.Equal(Desk.FindAll(TreeScope.Children, Condition.TrueCondition).Count, n);
    }

    [Fact]
    public void ReceptionGeometry()
    {
        Desk.AddChild(401, 1, "Qt5QWindowIcon", "Reception", "", new Rect(100, 20, 800, 600));
        var rec = new Reception { Scale = 1.5, SummaryBox = new Rect(0, 0, 10, 91) };
        rec.Win = Uia.TopWindows().Find(t => t.Hwnd == new IntPtr(401));
        // Worked numbers, with the window at (100,20) and scale 1.5: (250-100)/1.5=100,
        // (35-20)/1.5=10, 90/1.5=60 and 45/1.5=30.
        Assert.Equal(new[] { 100, 10, 60, 30 }, rec.Rel(new Rect(250, 35, 90, 45)));
        // A height of 91 at scale 1.5 is about 60.7, which is above 60.
        Assert.True(rec.SummaryExpanded);
    }

    [Fact]
    public void UnreadRetitledAndUnlistedWindows()
    {
        // Nothing has handle 501 yet, so its class is empty. After Add, a fresh Read finds it,
        // even under a new title.
        Assert.Equal("", Read(Win(501, "a")).ClassOf(Win(501, "a")));
        Add(501, "Late", "a");
        Assert.Equal("Late", Read(Win(501, "a")).ClassOf(Win(501, "a")));
        Assert.Equal("Late", Read(Win(501, "b")).ClassOf(Win(501, "b")));
        Add(502, "Other", "c");
        // Only 502 was read, so asking about 501 gives an empty class.
        Assert.Equal("", Read(Win(502, "c")).ClassOf(Win(501, "b")));
    }

    [Fact]
    public void ProbeFalseOrNull()
    {
        Add(601, "", "Reception").AddChild(0, 601, "", "", "Pane", Rect.Empty);
        var s = Read(Win(601, "Reception"));
        // A child with id Pane gives false, while an unread handle, a zero handle and a window
        // with no children all give null.
        Assert.False(s.QtVisibleOf(new IntPtr(601)));
        Assert.Null(s.QtVisibleOf(new IntPtr(602)));
        Assert.Null(s.QtVisibleOf(IntPtr.Zero));
        Add(602, "", "Reception");
        Assert.Null(Read(Win(602, "Reception")).QtVisibleOf(new IntPtr(602)));
    }

    [Fact]
    public void FailingUiaGivesNullProbeAndCountMinusOne()
    {
        Add(701, "", "Reception").AddChild(0, 701, "", "", "UIWindow1", Rect.Empty);
        // The flag is static, so the finally block must clear it, or every later FromHandle and
        // FindAll would throw. The test expects true with a count of -1.
        AutomationElement.Unavailable = true;
        try
        {
            var s = Read(Win(701, "Reception"));
            int n;
            Assert.Null(s.QtVisibleOf(new IntPtr(701)));
            Assert.True(s.UiaWindows(out n));
            Assert.Equal(-1, n);
        }
        finally { AutomationElement.Unavailable = false; }
    }

    [Fact]
    public void IsReceptionNeedsTitleAndQtOrUnknownClass()
    {
        Assert.False(Uia.IsReception("Notes", ""));
        Assert.False(Uia.IsReception("Reception", "Chrome_WidgetWin_1"));
    }

    [Fact]
    public void RelRoundsHalfToEvenAndSummaryNeedsMoreThan60Scaled()
    {
        var rec = new Reception { Win = new TopWin(), Scale = 1.0 };
        // Rounding is half-to-even, so 2.5 rounds to 2 and 3.5 rounds to 4.
        Assert.Equal(new[] { 2, 4, 0, 0 }, rec.Rel(new Rect(2.5, 3.5, 0, 0)));
        rec.Scale = 1.25;
        rec.SummaryBox = new Rect(0, 0, 10, 75);
        // 75/1.25 is exactly 60, which is not more than 60, so this is false; 75.5/1.25 is 60.4,
        // so the next check is true.
        Assert.False(rec.SummaryExpanded);
        rec.SummaryBox = new Rect(0, 0, 10, 75.5);
        Assert.True(rec.SummaryExpanded);
        rec.SummaryBox = Rect.Empty;
        Assert.False(rec.SummaryExpanded);
    }
}
