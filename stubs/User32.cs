// Stand-in for Windows' user32 (window styles, layered windows, topmost placement, hotkeys, the
// foreground window, key state). Mono maps user32.dll to no-op stubs, so off Windows the build compiles this
// file in place of Native's P/Invoke declarations. It answers over Windows Forms' own windows
// (Control.FromHandle): extended styles and layered attributes are kept per handle, SetWindowPos
// moves, sizes and shows the form, the client rectangle comes from the control, and a registered hotkey
// pressed in one of our own windows reaches the registered window's procedure as WM_HOTKEY.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace TavernLens
{
    public static partial class Native
    {
        const int GwlExStyle = -20, WsExLayered = 0x80000;
        const uint SwpNoSize = 0x1, SwpNoMove = 0x2, SwpShowWindow = 0x40, SwpHideWindow = 0x80;
        static readonly Dictionary<IntPtr, int> styles = new Dictionary<IntPtr, int>();
        static readonly Dictionary<IntPtr, Tuple<uint, byte, uint>> layered = new Dictionary<IntPtr, Tuple<uint, byte, uint>>();
        const int WmKeyDown = 0x100, WmChar = 0x102, WmSysKeyDown = 0x104, WmSysChar = 0x106, WmHotKey = 0x312;
        // Per id: the registered window, its modifiers (MOD_ALT 1, MOD_CONTROL 2, MOD_SHIFT 4; MOD_NOREPEAT
        // 0x4000 only changes repeats, which Mono does not mark) and key.
        static readonly Dictionary<int, Tuple<IntPtr, uint, uint>> hotkeys = new Dictionary<int, Tuple<IntPtr, uint, uint>>();
        static readonly MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
        static HotKeyFilter hotkeyFilter;
        static bool hotkeyChar;

        public static bool SetProcessDPIAware() { return true; }
        public static bool RegisterHotKey(IntPtr h, int id, uint modifiers, uint key)
        {
            lock (hotkeys)
            {
                if (hotkeys.ContainsKey(id)) return false;
                hotkeys[id] = Tuple.Create(h, modifiers, key);
                if (hotkeyFilter == null) Application.AddMessageFilter(hotkeyFilter = new HotKeyFilter());
                return true;
            }
        }
        public static bool UnregisterHotKey(IntPtr h, int id) { lock (hotkeys) return hotkeys.Remove(id); }
        public static IntPtr GetForegroundWindow() { var f = Form.ActiveForm; return f == null || f.IsDisposed ? IntPtr.Zero : f.Handle; }
        public static bool IsIconic(IntPtr h) { var f = Control.FromHandle(h) as Form; return f != null && f.WindowState == FormWindowState.Minimized; }
        public static int GetWindowLong(IntPtr h, int index) { int v; lock (styles) return index == GwlExStyle && styles.TryGetValue(h, out v) ? v : 0; }
        public static int SetWindowLong(IntPtr h, int index, int value)
        {
            lock (styles) { int old = GetWindowLong(h, index); if (index == GwlExStyle) styles[h] = value; return old; }
        }
        public static bool SetLayeredWindowAttributes(IntPtr h, uint key, byte alpha, uint flags)
        {
            if ((GetWindowLong(h, GwlExStyle) & WsExLayered) == 0) return false;
            lock (layered) layered[h] = Tuple.Create(key, alpha, flags);
            return true;
        }
        public static bool GetLayeredWindowAttributes(IntPtr h, out uint key, out byte alpha, out uint flags)
        {
            Tuple<uint, byte, uint> a; key = 0; alpha = 0; flags = 0;
            lock (layered) if ((GetWindowLong(h, GwlExStyle) & WsExLayered) == 0 || !layered.TryGetValue(h, out a)) return false;
            key = a.Item1; alpha = a.Item2; flags = a.Item3; return true;
        }
        // The key state as this process sees it: here only our own windows have the keyboard.
        public static short GetAsyncKeyState(int key) { return (short)(key == 0x12 && (Control.ModifierKeys & Keys.Alt) != 0 ? -32768 : 0); }
        public static bool SetWindowPos(IntPtr h, IntPtr after, int x, int y, int w, int ht, uint flags)
        {
            var f = Control.FromHandle(h) as Form;
            if (f == null) return false;
            if (after == new IntPtr(-1)) f.TopMost = true;
            if ((flags & SwpNoMove) == 0) f.Location = new Point(x, y);
            if ((flags & SwpNoSize) == 0) f.Size = new Size(w, ht);
            if ((flags & SwpShowWindow) != 0 && !f.Visible) f.Show();
            if ((flags & SwpHideWindow) != 0) f.Hide();
            return true;
        }
        static bool GetClientRect(IntPtr h, out RECT r)
        {
            var c = Control.FromHandle(h); r = new RECT();
            if (c == null) return false;
            r.Right = c.ClientSize.Width; r.Bottom = c.ClientSize.Height; return true;
        }
        static bool ClientToScreen(IntPtr h, ref POINT p)
        {
            var c = Control.FromHandle(h);
            if (c == null) return false;
            var s = c.PointToScreen(new Point(p.X, p.Y)); p.X = s.X; p.Y = s.Y; return true;
        }

        // Windows posts WM_HOTKEY to the registered window and the key goes no further; here only our own
        // windows have the keyboard, so each key down in one of them is checked against the registrations.
        class HotKeyFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                // Mono queues the key's character after its key down: it goes with the hotkey.
                if (m.Msg == WmChar || m.Msg == WmSysChar) { bool swallow = hotkeyChar; hotkeyChar = false; return swallow; }
                if (m.Msg != WmKeyDown && m.Msg != WmSysKeyDown || Control.FromHandle(m.HWnd) == null) return false;
                var held = Control.ModifierKeys;
                uint modifiers = ((held & Keys.Alt) != 0 ? 1u : 0) | ((held & Keys.Control) != 0 ? 2u : 0) | ((held & Keys.Shift) != 0 ? 4u : 0);
                uint key = (uint)((Keys)m.WParam.ToInt32() & Keys.KeyCode);
                KeyValuePair<int, Tuple<IntPtr, uint, uint>> hit;
                lock (hotkeys) hit = hotkeys.FirstOrDefault(k => k.Value.Item3 == key && (k.Value.Item2 & 7) == modifiers);
                var target = hit.Value == null ? null : Control.FromHandle(hit.Value.Item1);
                hotkeyChar = target != null && !target.IsDisposed;
                if (!hotkeyChar) return false;
                int id = hit.Key;
                target.BeginInvoke((Action)delegate { wndProc.Invoke(target, new object[] { Message.Create(target.Handle, WmHotKey, new IntPtr(id), IntPtr.Zero) }); });
                return true;
            }
        }
    }
}
