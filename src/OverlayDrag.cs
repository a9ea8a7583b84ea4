using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TavernLens
{
    /// <summary>
    /// Alt held suspends every surface's click-through; Alt + left drag moves a surface and every
    /// other surface with its LayoutKey. Offsets are saved per LayoutKey in Settings.Panels.
    /// </summary>
    public static class OverlayDrag
    {
        const int WmMouseMove = 0x200, WmLButtonDown = 0x201, WmLButtonUp = 0x202;
        static readonly List<Floating> surfaces = new List<Floating>();
        static Dictionary<string, PanelOffset> saved;
        static Timer timer;
        static bool held;
        static Floating dragging; static Control grabbed; static Point start, startOffset;

        // Held anywhere: the game has the keyboard focus, not the overlay.
        public static bool Alt { get { return (Native.GetAsyncKeyState(0x12) & 0x8000) != 0; } }

        // Called from Floating's constructor, before the handle exists. The key defaults to the
        // type name, so the side guide (Overlay) and the session panel keep their own offsets.
        public static void Register(Floating surface)
        {
            surface.LayoutKey = surface.GetType().Name;
            // Main has read the same file just before it built its surfaces. A diagnostic run
            // (--test, screenshots, replays) keeps the default layout and saves no offsets.
            if (saved == null) saved = Program.DiagnosticMode ? new Dictionary<string, PanelOffset>() : Store.Read("settings.json", new Settings()).Panels;
            PanelOffset offset;
            if (saved.TryGetValue(surface.LayoutKey, out offset)) surface.LayoutOffset = new Point(offset.X, offset.Y);
            surfaces.Add(surface);
            surface.Disposed += delegate { surfaces.Remove(surface); };
            if (timer != null) return;
            timer = new Timer { Interval = 50 };
            timer.Tick += delegate { Poll(); };
            timer.Start();
            Application.AddMessageFilter(new Filter());
        }

        static void Poll()
        {
            if (Alt == held) return;
            held = Alt;
            foreach (var s in surfaces.ToList())
                if (s.IsHandleCreated && !s.IsDisposed) s.ApplyPassThrough(held ? false : s.WantsPassThrough);
        }

        class Filter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg == WmLButtonDown && Alt)
                {
                    var control = Control.FromHandle(m.HWnd);
                    var surface = control == null ? null : control.FindForm() as Floating;
                    if (surface == null || !surfaces.Contains(surface)) return false;
                    dragging = surface; grabbed = control; grabbed.Capture = true;
                    start = Cursor.Position; startOffset = surface.LayoutOffset;
                    return true;
                }
                if (dragging == null || m.Msg != WmMouseMove && m.Msg != WmLButtonUp) return false;
                var offset = new Point(startOffset.X + Cursor.Position.X - start.X, startOffset.Y + Cursor.Position.Y - start.Y);
                foreach (var s in surfaces.Where(x => x.LayoutKey == dragging.LayoutKey).ToList())
                {
                    s.LayoutOffset = offset;
                    if (s.Visible) s.Place(s.LayoutBase);
                }
                if (m.Msg == WmLButtonUp)
                {
                    grabbed.Capture = false;
                    saved[dragging.LayoutKey] = new PanelOffset { X = offset.X, Y = offset.Y };
                    var main = Application.OpenForms.OfType<Main>().FirstOrDefault();
                    if (main != null && !Program.DiagnosticMode) { main.Settings.Panels[dragging.LayoutKey] = saved[dragging.LayoutKey]; main.SavePreferences(); }
                    dragging = null; grabbed = null;
                }
                return true;
            }
        }
    }
}
