/*
 * Keeps shared caches of each window's UIA class name, a probe of the reception window's children
 * and a count of UIA top-level windows, all filled by one background thread. Read prunes classes
 * for windows no longer listed, starts that thread only if none is running, waits up to waitMs,
 * then copies the caches into an immutable snapshot. The probe and the count enter the snapshot
 * only if stamped within FreshSec seconds.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace QnAx
{
    public class StatusUia
    {
        private static readonly object gate = new object();
        /// <summary>
        /// Value is { title when read, class name }; an entry counts only while the title still
        /// matches, so a retitled window is queried again.
        /// </summary>
        private static readonly Dictionary<IntPtr, string[]> classes = new Dictionary<IntPtr, string[]>();
        private static IntPtr qtHwnd = IntPtr.Zero;
        private static bool? qtVal;
        /// <summary>
        /// MinValue keeps the probe stale until the worker first stamps it; topAt starts the same
        /// way.
        /// </summary>
        private static DateTime qtAt = DateTime.MinValue;
        private static int topCount;
        private static DateTime topAt = DateTime.MinValue;
        private const double FreshSec = 30;
        /// <summary>
        /// At most one worker runs; a live one is reused instead of starting another.
        /// </summary>
        private static Thread worker;
        private readonly Dictionary<IntPtr, string[]> cls;
        private readonly IntPtr probeHwnd;
        private readonly bool? probeVal;
        private readonly bool hasTop;
        private readonly int top;

        private StatusUia(Dictionary<IntPtr, string[]> c, IntPtr h, bool? v, bool ht, int t)
        {
            cls = c; probeHwnd = h; probeVal = v; hasTop = ht; top = t;
        }

        public static StatusUia Read(List<Native.Win> ws, int waitMs)
        {
            Thread th;
            lock (gate)
            {
                var live = new HashSet<IntPtr>();
                foreach (var w in ws) live.Add(w.Hwnd);
                foreach (var k in new List<IntPtr>(classes.Keys))
                    if (!live.Contains(k)) classes.Remove(k);

                // While an earlier worker still runs, this call's window list is not queued; it
                // only waits on that worker.
                if (worker == null || !worker.IsAlive)
                {
                    var all = new List<Native.Win>(ws);
                    var need = new List<Native.Win>();
                    // Known returns "" for a missing entry or a changed title, so both land in
                    // need.
                    foreach (var w in ws) if (Known(w).Length == 0) need.Add(w);
                    worker = new Thread(() => Work(all, need));
                    worker.IsBackground = true;
                    worker.Start();
                }
                th = worker;
            }
            // Returns after waitMs even if the worker is still busy, so the snapshot holds
            // whatever has been stored so far.
            th.Join(waitMs);
            lock (gate)
            {
                var now = DateTime.UtcNow;
                // A probe stamped 31 seconds ago is stale: the snapshot gets IntPtr.Zero and null.
                bool qtKnown = (now - qtAt).TotalSeconds < FreshSec;
                return new StatusUia(new Dictionary<IntPtr, string[]>(classes),
                    qtKnown ? qtHwnd : IntPtr.Zero,
                    qtKnown ? qtVal : null,
                    (now - topAt).TotalSeconds < FreshSec,
                    topCount);
            }
        }

        /// <summary>
        /// Reads the shared cache, so callers must hold gate.
        /// </summary>
        private static string Known(Native.Win w)
        {
            string[] e;
            return (classes.TryGetValue(w.Hwnd, out e) && e[0] == w.Title) ? e[1] : "";
        }

        // Class discovery, then the Qt probe's one FindAll, then the global UIA count — each into its
        // own cache, off the caller's thread.
        private static void Work(List<Native.Win> all, List<Native.Win> need)
        {
            try
            {
                foreach (var w in need)
                {
                    var c = Uia.ClassOf(w.Hwnd);
                    // An empty class is not cached, so that window is retried on the next Read.
                    if (c.Length > 0)
                        lock (gate) classes[w.Hwnd] = new[] { w.Title, c };
                }
                Native.Win rec = null;
                lock (gate)
                {
                    foreach (var w in all)
                    {
                        var c = Known(w);
                        // The first match in list order wins.
                        if (Uia.IsReception(w.Title, c)) { rec = w; break; }
                    }
                }
                // The probe runs whenever a reception matched.
                if (rec != null)
                {
                    var v = QtVisible(rec.Hwnd);
                    lock (gate) { qtHwnd = rec.Hwnd; qtVal = v; qtAt = DateTime.UtcNow; }
                }
                int n;
                // A failed count is stored as -1 and still stamped fresh, so UiaWindows can report
                // true with n = -1.
                try { n = Uia.TopWindows().Count; } catch (Exception) { n = -1; }
                lock (gate) { topCount = n; topAt = DateTime.UtcNow; }
            }
            catch (Exception)
            {
            }
        }

        // One FindAll, value judged on its own.
        private static bool? QtVisible(IntPtr hwnd)
        {
            try
            {
                var all = System.Windows.Automation.AutomationElement.FromHandle(hwnd)
                    .FindAll(System.Windows.Automation.TreeScope.Children, System.Windows.Automation.Condition.TrueCondition);
                foreach (System.Windows.Automation.AutomationElement c in all)
                    if ((c.Current.AutomationId ?? "").StartsWith("UIWindow", StringComparison.Ordinal)) return true;
                return all.Count > 0 ? (bool?)false : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string ClassOf(Native.Win w)
        {
            string[] e;
            return (cls.TryGetValue(w.Hwnd, out e) && e[0] == w.Title) ? e[1] : "";
        }

        public bool? QtVisibleOf(IntPtr rec)
        {
            // Only the exact handle that was probed gets the value; any other handle, including
            // Zero, gets null.
            return rec != IntPtr.Zero && rec == probeHwnd ? probeVal : null;
        }

        public bool UiaWindows(out int n)
        {
            n = top;
            return hasTop;
        }
    }
}
