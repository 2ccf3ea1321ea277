/*
 * Shapes that UIA navigation fills in: top-level windows, conversation rows, buttons and the
 * reception with every pane's bounds. All rectangles are in UIA screen coordinates, and Rel turns
 * them into window-relative units divided by Scale. UiaError carries the step that failed plus
 * extra details.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using AE = System.Windows.Automation.AutomationElement;

namespace QnAx
{
    // A top level window seen over UIA, as opposed to one seen over EnumWindows.
    public class TopWin
    {
        public AE El;
        public IntPtr Hwnd;
        public int Pid;
        /// <summary>
        /// Empty defaults let comparisons on Title and Cls run without a null check.
        /// </summary>
        public string Title = "";
        public string Cls = "";
        public Rect R;
    }

    // One row of the reception's conversation list, addressed by its row element.
    public class Conv
    {
        public AE El;
        public string Nick;
        public Rect R;
    }

    // One button of a window, addressed by its HWND.
    public class Button
    {
        public string Name;
        public Rect R;
        public IntPtr Hwnd;
    }

    // Everything the reception's UIA tree knows in one pass, in one coordinate space (the UIA one):
    // the tab bar, the compose box, the conversation list, each pane, plus any notice and its buttons.
    public class Reception
    {
        public TopWin Win;
        /// <summary>
        /// Rel divides by it and SummaryExpanded multiplies by it.
        /// </summary>
        public double Scale = 1.0;
        public string Account = "";
        public List<string> Tabs = new List<string>();
        public string HeaderNick = "";
        public AE Input;
        public string InputValue;
        public Rect InputR = Rect.Empty;
        public Rect SendR = Rect.Empty;
        public List<Conv> Convs = new List<Conv>();
        public Rect ConvBox = Rect.Empty;
        public Rect MsgBox = Rect.Empty;
        public Rect SideBox = Rect.Empty;
        public string Status = "";
        /// <summary>
        /// SummaryExpanded needs a height above 60 * Scale, so more than 75 at Scale 1.25; an empty
        /// box counts as collapsed.
        /// </summary>
        public Rect SummaryBox = Rect.Empty;
        public IntPtr SummaryHwnd = IntPtr.Zero;
        // Judged only from the box it saw.
        public bool SummaryExpanded { get { return !SummaryBox.IsEmpty && SummaryBox.Height > 60 * Scale; } }
        public bool QtVisible;
        public bool WebHidden;
        public int Nodes;
        public List<string> SheetTexts = new List<string>();
        public List<Button> SheetButtons = new List<Button>();
        public TopWin Sheet;
        public bool SheetOnly;
        public TopWin Notice;

        /// <summary>
        /// Gives { x, y, width, height } relative to Win.R and divided by Scale, rounded half to
        /// even: with Win.R.X 100, r.X 250, width 90 and Scale 1.5, x is 100 and width is 60.
        /// </summary>
        public int[] Rel(Rect r)
        {
            return new[] { (int)Math.Round((r.X - Win.R.X) / Scale), (int)Math.Round((r.Y - Win.R.Y) / Scale),
                           (int)Math.Round(r.Width / Scale), (int)Math.Round(r.Height / Scale) };
        }
    }

    // A navigation step that asked for something and did not get it.
    public class UiaError : Exception
    {
        public string Step;
        public Dictionary<string, object> Extra;
        /// <summary>
        /// The step doubles as the exception message.
        /// </summary>
        public UiaError(string step, Dictionary<string, object> extra) : base(step) { Step = step; Extra = extra; }
    }

    // The UIA reads that StatusUia's worker makes.
    public static class Uia
    {
        /// <summary>
        /// The UIA class name of the element for hwnd, or "" when it cannot be read.
        /// </summary>
        public static string ClassOf(IntPtr hwnd)
        {
            try { return AE.FromHandle(hwnd).Current.ClassName ?? ""; }
            catch (Exception) { return ""; }
        }

        /// <summary>
        /// A title with "Reception" and a class still unknown ("") or a Qt one.
        /// </summary>
        public static bool IsReception(string title, string cls)
        {
            return title.Contains("Reception") && (cls.Length == 0 || cls.StartsWith("Qt", StringComparison.Ordinal));
        }

        /// <summary>
        /// The desktop's children; exceptions pass to the caller.
        /// </summary>
        public static List<TopWin> TopWindows()
        {
            var list = new List<TopWin>();
            foreach (AE e in AE.RootElement.FindAll(System.Windows.Automation.TreeScope.Children, System.Windows.Automation.Condition.TrueCondition))
            {
                var c = e.Current;
                list.Add(new TopWin { El = e, Hwnd = new IntPtr(c.NativeWindowHandle), Pid = c.ProcessId,
                    Title = c.Name ?? "", Cls = c.ClassName ?? "", R = c.BoundingRectangle });
            }
            return list;
        }
    }
}
