using System;
using System.Drawing;
using System.Windows.Forms;

namespace TavernLens
{
    // Base for every transparent, always-on-top surface. It is a borderless top-level window
    // that can be made click-through with WS_EX_TRANSPARENT; holding Alt suspends the
    // click-through so the surface can be grabbed.
    public class Floating : Form
    {
        private const int GwlExStyle = -20;
        private const int WsExToolWindow = 0x80;
        private const int WsExTransparent = 0x20;
        private const int WsExLayered = 0x80000;
        private const uint LwaColorKey = 0x1;
        private const uint LwaAlpha = 0x2;
        private const uint SwpNoActivate = 0x10;
        private const uint SwpShowWindow = 0x40;

        // Whether the surface is currently left out of screen captures.
        public bool CaptureExcluded;
        internal string LayoutKey;
        // Offset added to every placement before it is applied.
        internal Point LayoutOffset;
        internal Rectangle LayoutBase;   // placement as last handed to Place, before the offset
        internal bool WantsPassThrough; // what the surface asked for, before Alt's override
        private bool? appliedPass;            // the last pass-through value actually applied

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            CaptureExcluded = false; // a fresh handle is not yet omitted from any capture
        }

        public Floating()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            DoubleBuffered = true;
            BackColor = Theme.Panel;
            ForeColor = Theme.Ink;
            Font = Theme.Font(10f, false);
            OverlayDrag.Register(this);
        }

        // The surface is shown without taking focus from the game.
        protected override bool ShowWithoutActivation { get { return true; } }

        // A tool window, so it stays out of the taskbar and the Alt+Tab list.
        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                cp.ExStyle |= WsExToolWindow;
                return cp;
            }
        }

        // Click-through follows the surface's stance, suspended while Alt is held so its
        // buttons take clicks.
        public void PassThrough(bool value)
        {
            WantsPassThrough = value;
            ApplyPassThrough(OverlayDrag.Alt ? false : value);
        }

        // Flips only on a change, so the window style is not rewritten needlessly.
        internal void ApplyPassThrough(bool value)
        {
            // appliedPass starts as null, so the first call always writes the style.
            if (appliedPass == value) return;
            appliedPass = value;
            int ex = Native.GetWindowLong(Handle, GwlExStyle);
            // Turning pass-through off clears only WS_EX_TRANSPARENT and leaves WS_EX_LAYERED set,
            // so the attributes below are set again on every later change.
            Native.SetWindowLong(Handle, GwlExStyle,
                value ? ex | WsExTransparent | WsExLayered
                      : ex & ~WsExTransparent);
            // A layered window needs its attributes set to stay visible.
            if (value || (ex & WsExLayered) != 0)
                Native.SetLayeredWindowAttributes(Handle,
                    (uint)(TransparencyKey.IsEmpty ? 0 : TransparencyKey.R | TransparencyKey.G << 8 | TransparencyKey.B << 16),
                    (byte)Math.Max(1, Math.Round(Opacity * 255)),
                    TransparencyKey.IsEmpty ? LwaAlpha : LwaColorKey | LwaAlpha);
        }

        // Places the surface topmost at the given bounds, shifted by LayoutOffset and clamped
        // to the working area of the monitor it lands on.
        public void Place(Rectangle b)
        {
            LayoutBase = b;
            b.Offset(LayoutOffset);
            var screen = Screen.FromRectangle(b).WorkingArea;
            // The minimum with the left edge is applied last, so a surface wider than the working
            // area stays pinned to its left edge. With an area of 0–1920, a width of 300 and
            // X=1800, X becomes 1620.
            b.X = Math.Max(screen.Left, Math.Min(b.X, screen.Right - b.Width));
            b.Y = Math.Max(screen.Top, Math.Min(b.Y, screen.Bottom - b.Height));
            if (Visible && Bounds == b) return;  // re-placing unchanged bounds does nothing
            // An IntPtr of -1 is HWND_TOPMOST. Show() follows so Visible matches the now-shown
            // window.
            Native.SetWindowPos(Handle, new IntPtr(-1), b.X, b.Y, b.Width, b.Height,
                SwpNoActivate | SwpShowWindow);
            if (!Visible) Show();
        }

        // Every surface draws a one-pixel border.
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var pen = new Pen(Design.Border))
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
        }
    }
}
