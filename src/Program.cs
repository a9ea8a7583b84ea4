/*
 * Starts the application. Test, replay and screenshot arguments each run once and exit; otherwise
 * the main form opens normally or in the background. Any startup failure is written to error.txt
 * under the store root.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace TavernLens
{
    public static class Program
    {
        public static bool DiagnosticMode;
        [STAThread]
        public static void Main(string[] args)
        {
            // Any first argument other than --background turns diagnostic mode on, so every test
            // and screenshot run sets it.
            DiagnosticMode = args.Length > 0 && args[0] != "--background";
            // DPI awareness and the text rendering default are set before any window exists, since
            // WinForms rejects the rendering default after a window is created.
            Native.SetProcessDPIAware();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                if (args.Length == 2 && args[0] == "--hud-screenshots") { HudTests.Screenshots(args[1]); return; }
                if (args.Length == 3 && args[0] == "--buff-replay") { BuffReplay.Run(args[1], args[2]); return; }
                if (args.Length > 0 && args[0] == "--test") { Tests.Run(args.Skip(1).ToArray()); return; }
                using (Main main = new Main())
                {
                    if (args.Length == 2 && args[0] == "--duos-screenshots")
                    {
                        main.SwitchMode(true);
                        main.CaptureSidebar(args[1]);
                        return;
                    }
                    if (args.Length == 2 && args[0] == "--sidebar-screenshots") { main.CaptureSidebar(args[1]); return; }
                    if (args.Length == 2 && args[0] == "--screenshot") { main.CapturePreview(args[1]); return; }
                    // The form starts minimized and off the taskbar, hides when first shown, then
                    // restores its normal state so a later Show looks regular.
                    if (args.Length == 1 && args[0] == "--background")
                    {
                        main.WindowState = FormWindowState.Minimized;
                        main.ShowInTaskbar = false;
                        main.Shown += delegate
                        {
                            main.Hide();
                            main.WindowState = FormWindowState.Normal;
                            main.ShowInTaskbar = true;
                        };
                    }
                    Application.Run(main);
                }
            }
            catch (Exception e)
            {
                File.WriteAllText(Path.Combine(Store.Root, "error.txt"), e.ToString());
                // A message box appears only for a plain start with no arguments, while every
                // failed run sets exit code 1.
                if (args.Length == 0) MessageBox.Show(e.Message, "TavernLens could not start");
                Environment.ExitCode = 1;
            }
        }
    }
}
