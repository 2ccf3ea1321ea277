/*
 * STAND-IN for Windows UI Automation (UIAutomationClient), which does not exist off Windows.
 * It holds a desktop tree in memory, with only the members QnAx calls, plus AddChild and
 * Unavailable so that an example or a test can play the desktop's part.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Windows.Automation
{
    public enum TreeScope { Children = 2 }

    public class Condition
    {
        public static readonly Condition TrueCondition = new Condition();
    }

    public class AutomationElementCollection : IEnumerable
    {
        private readonly List<AutomationElement> items;
        internal AutomationElementCollection(List<AutomationElement> l) { items = l; }
        public int Count { get { return items.Count; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class AutomationElement
    {
        public struct AutomationElementInformation
        {
            public string ClassName { get; internal set; }
            public string AutomationId { get; internal set; }
            public string Name { get; internal set; }
            public int ProcessId { get; internal set; }
            public int NativeWindowHandle { get; internal set; }
            public Rect BoundingRectangle { get; internal set; }
        }

        private static readonly object gate = new object();
        private readonly List<AutomationElement> children = new List<AutomationElement>();
        public static readonly AutomationElement RootElement = new AutomationElement();
        /// <summary>
        /// Stand-in only: while true, FromHandle and FindAll throw, as when the UIA service does not answer.
        /// </summary>
        public static volatile bool Unavailable;
        public AutomationElementInformation Current { get; private set; }

        /// <summary>
        /// Stand-in only: puts a new element under this one and returns it.
        /// </summary>
        public AutomationElement AddChild(int hwnd, int pid, string cls, string name, string automationId, Rect r)
        {
            var e = new AutomationElement();
            e.Current = new AutomationElementInformation { NativeWindowHandle = hwnd, ProcessId = pid,
                ClassName = cls, Name = name, AutomationId = automationId, BoundingRectangle = r };
            lock (gate) children.Add(e);
            return e;
        }

        public static AutomationElement FromHandle(IntPtr hwnd)
        {
            Check();
            lock (gate)
            {
                var e = RootElement.Find(hwnd.ToInt32());
                if (e == null) throw new ArgumentException("No element has handle " + hwnd);
                return e;
            }
        }

        public AutomationElementCollection FindAll(TreeScope scope, Condition condition)
        {
            Check();
            lock (gate) return new AutomationElementCollection(new List<AutomationElement>(children));
        }

        private AutomationElement Find(int hwnd)
        {
            foreach (var c in children)
            {
                if (c.Current.NativeWindowHandle == hwnd) return c;
                var d = c.Find(hwnd);
                if (d != null) return d;
            }
            return null;
        }

        private static void Check()
        {
            if (Unavailable) throw new InvalidOperationException("UI Automation did not answer");
        }
    }
}
