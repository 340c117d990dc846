/*
 * Reads per-monitor DPI through Win32 and turns it into a ratio of 96 to DPI. GetDpi finds the
 * monitor from a point one pixel inside the screen's top-left corner and asks Shcore for its DPI.
 * Both scale methods call it and return 1 on any exception.
 */
using System;
using System.Runtime.InteropServices;

namespace WPF.MDI
{
    public static class Common
    {
        //定义DPI枚举
        public enum DpiType
        {
            /// <summary>
            /// 生效的DPI
            /// </summary>
            Effective = 0,
            /// <summary>
            /// 文本的DPI
            /// </summary>
            Angular = 1,
            /// <summary>
            /// 原始DPI
            /// </summary>
            Raw = 2,
        }

        //获取显示器句柄
        [DllImport("User32.dll")]
        private static extern IntPtr MonitorFromPoint([In]System.Drawing.Point pt, [In]uint dwFlags);

        //获取dpi
        [DllImport("Shcore.dll")]
        private static extern IntPtr GetDpiForMonitor([In]IntPtr hmonitor, [In]DpiType dpiType, out uint dpiX, out uint dpiY);

        /// <summary>
        /// 当前屏幕DPI
        /// </summary>
        public static void GetDpi(this System.Windows.Forms.Screen screen, DpiType dpiType, out uint dpiX, out uint dpiY)
        {
            // Flag 2 asks for the nearest monitor if the point falls on none; the one-pixel offset
            // keeps the point inside this screen's own bounds.
            GetDpiForMonitor(MonitorFromPoint(new System.Drawing.Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1), 2), dpiType, out dpiX, out dpiY);
        }

        /// <summary>
        /// 获取缩放比例
        /// </summary>
        public static double GetScreenScale1()
        {
            try
            {
                // 获取显示器列表
                int count = System.Windows.Forms.Screen.AllScreens.Length;
                // Result is 96 divided by the first screen's effective DPI, e.g. 144 DPI gives
                // about 0.667, the inverse of a 150% scaling.
                uint dpiX, dpiY;
                // 获取主显示器DPI(第一屏幕)
                System.Windows.Forms.Screen.AllScreens[0].GetDpi(DpiType.Effective, out dpiX, out dpiY);
                // 返回缩放值
                return (double)96 / (double)dpiX;
            }
            catch (Exception)
            {

            }
            return 1;
        }

        public static double GetScreenScale2()
        {
            try
            {
                // 获取显示器列表
                int count = System.Windows.Forms.Screen.AllScreens.Length;
                uint dpiX, dpiY;

                // Logs every screen's DPI and scale only; these values do not feed the result.
                for (int i = 0; i < count; i++)
                {
                    System.Windows.Forms.Screen.AllScreens[i].GetDpi(DpiType.Effective, out dpiX, out dpiY);

                    double scale0 = (double)96 / (double)dpiX;
                    TCoreAPI.Logger.Debug("Common", "[GetScreenScale2] screen: " + i + " dpiX: " + dpiX);
                    TCoreAPI.Logger.Debug("Common", "[GetScreenScale2] scrren: " + i + " scale: " + scale0);
                }

                // only one scrren.
                if (count == 1)
                {
                    // With exactly one screen this loop returns on its first pass; with two or
                    // more screens the method falls through to 1.
                    for (int i = 0; i < count; i++)
                    {
                        uint dpiX0, dpiY0;

                        // 获取主显示器DPI(第一屏幕)
                        System.Windows.Forms.Screen.AllScreens[i].GetDpi(DpiType.Effective, out dpiX0, out dpiY0);
                        // 返回缩放值
                        return (double)96 / (double)dpiX0;
                    }
                }
            }
            catch (Exception)
            {

            }
            return 1;
        }
    }
}
