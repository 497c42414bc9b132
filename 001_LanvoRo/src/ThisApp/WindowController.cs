using System.Runtime.InteropServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.ThisApp
{
    /// <summary>
    /// Hides AutoCAD's main window while an unattended merge runs and shows it again afterwards,
    /// through the window's handle.
    /// </summary>
    public static class WindowController
    {
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(nint hWnd, int nCmdShow);

        public static void HideAutoCAD() => ShowMainWindow(SW_HIDE);

        public static void ShowAutoCAD() => ShowMainWindow(SW_SHOW);

        private static void ShowMainWindow(int command) => ShowWindow(Application.MainWindow.Handle, command);
    }
}
