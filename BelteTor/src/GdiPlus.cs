/*
 * Captures the screen into a Bitmap in three ways, resizes bitmaps and asks Windows whether a
 * screen saver is running. GetScreenSnapshot and GetScreenSnapshot2 go through
 * Graphics.CopyFromScreen: the first takes the screen from its origin, the second the whole
 * virtual screen across every monitor. GetDesktopImage does the same with raw GDI calls, copying
 * the desktop into a memory bitmap and turning that into a managed Bitmap. The capture methods
 * return null when they cannot make a bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace BelteTor
{
    /// <summary>
    /// access to screen capture and screen saver state
    /// </summary>
    public class GdiPlus
    {
        /// <summary>
        /// Indices for GetSystemMetrics that give the primary screen's width and height in pixels.
        /// </summary>
        public const int SM_CXSCREEN = 0;
        public const int SM_CYSCREEN = 1;

        public const int SRCCOPY = 0xCC0020; /* dest = source */
        /// <summary>
        /// SystemParametersInfo action that writes into its bool argument whether a screen saver is
        /// running.
        /// </summary>
        const int SPI_GETSCREENSAVERRUNNING = 114;

        [DllImport("user32.dll", EntryPoint = "GetDesktopWindow")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll", EntryPoint = "GetDC")]
        public static extern IntPtr GetDC(IntPtr ptr);

        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
        public static extern int GetSystemMetrics(int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetWindowDC")]
        public static extern IntPtr GetWindowDC(Int32 ptr);

        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);

        [DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
        public static extern IntPtr DeleteDC(IntPtr hDc);

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern IntPtr DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
        public static extern bool BitBlt(IntPtr hdcDest, int xDest, int yDest, int wDest, int hDest, IntPtr hdcSource, int xSrc, int ySrc, int RasterOp);

        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleBitmap")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll", EntryPoint = "SelectObject")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr bmp);

        // SystemParametersInfo
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool SystemParametersInfo(int uAction, int uParam, ref bool lpvParam, int flags);

        /// <summary>
        /// Laid out like the Win32 SIZE pair; GetDesktopImage uses it only to hold the screen width
        /// and height.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SIZE
        {
            public int cx;
            public int cy;
        }

        /// <summary>
        /// Stretches the whole source onto newW by newH without keeping the aspect ratio, e.g.
        /// 200x100 into 50x50 shrinks width by 4 and height by 2. Any exception, such as a zero
        /// size, gives null.
        /// </summary>
        public static Bitmap ResizeImage(Bitmap bmp, int newW, int newH, int Mode)
        {
            try
            {
                Bitmap resized = new Bitmap(newW, newH);
                Graphics g = Graphics.FromImage(resized);

                g.InterpolationMode = InterpolationMode.High;
                g.DrawImage(bmp, new Rectangle(0, 0, newW, newH), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
                g.Dispose();

                return resized;
            }
            catch
            {
                return null;
            }
        }   // End Function ResizeImage

        public static bool IsScreenSaverRunning()
        {
            // Starts false, so false comes back if the call does not set it.
            bool isRunning = false;

            SystemParametersInfo(SPI_GETSCREENSAVERRUNNING, 0, ref isRunning, 0);

            return isRunning;
        }   // End Function IsScreenSaverRunning

        /// <summary>
        /// Copies from screen point (0,0) to bitmap point (0,0); any exception, such as a failed
        /// bitmap allocation, gives null.
        /// </summary>
        public static Bitmap GetScreenSnapshot()
        {
            try
            {
                Bitmap screen = new Bitmap(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height);
                using (Graphics g = Graphics.FromImage(screen))
                {
                    g.CopyFromScreen(new Point(0, 0), new Point(0, 0), System.Windows.Forms.Screen.AllScreens[0].Bounds.Size);
                    g.Dispose();
                }
                return screen;
            }
            catch (Exception)
            {
                return null;
            }
        }   // End Function GetScreenSnapshot

        public static Bitmap GetScreenSnapshot2()
        {
            // The virtual screen can start at negative coordinates, e.g. X = -1920 with a monitor
            // left of the primary; copying from (X, Y) to (0, 0) puts that corner at the bitmap's
            // origin.
            Rectangle rect = System.Windows.Forms.SystemInformation.VirtualScreen;
            // A zero-sized bitmap would throw in the Bitmap constructor, so null is returned
            // first.
            if (rect.Width == 0 || rect.Height == 0)
            {
                return null;
            }
            Bitmap screen = new Bitmap(rect.Width, rect.Height
                                                    , PixelFormat.Format32bppRgb);
            if (screen != null)
            {
                using (Graphics g = Graphics.FromImage(screen))
                {
                    if (g != null)
                    {
                        g.CopyFromScreen(rect.X, rect.Y, 0, 0, rect.Size, CopyPixelOperation.SourceCopy);
                    }
                    else
                    {
                        DeviceBase.DebugString(string.Format("Graphics g={0}", g));
                    }
                }
            }

            return screen;
        }   // End Function GetScreenSnapshot2

        public static Bitmap GetDesktopImage()
        {
            SIZE size;
            IntPtr hBitmap;
            // Order matters: a memory DC and bitmap compatible with the desktop DC, BitBlt into
            // them, then the old bitmap back, DC release, conversion and deletion.
            IntPtr hDC = GdiPlus.GetDC(GdiPlus.GetDesktopWindow());
            IntPtr hMemDC = GdiPlus.CreateCompatibleDC(hDC);

            size.cx = GdiPlus.GetSystemMetrics(SM_CXSCREEN);
            size.cy = GdiPlus.GetSystemMetrics(SM_CYSCREEN);

            hBitmap = CreateCompatibleBitmap(hDC, size.cx, size.cy);

            if (hBitmap != IntPtr.Zero)
            {
                // The original bitmap is selected back before DeleteDC so hBitmap is no longer
                // held by the memory DC when it is converted and deleted.
                IntPtr hOld = GdiPlus.SelectObject(hMemDC, hBitmap);
                GdiPlus.BitBlt(hMemDC, 0, 0, size.cx, size.cy, hDC, 0, 0, SRCCOPY);
                GdiPlus.SelectObject(hMemDC, hOld);
                GdiPlus.DeleteDC(hMemDC);
                GdiPlus.ReleaseDC(GdiPlus.GetDesktopWindow(), hDC);
                // FromHbitmap builds a GDI+ bitmap that does not own the GDI handle, which is why
                // hBitmap is deleted right after.
                Bitmap bmp = System.Drawing.Image.FromHbitmap(hBitmap);
                GdiPlus.DeleteObject(hBitmap);
                GC.Collect();

                return bmp;
            }

            return null;
        }   // End Function GetDesktopImage

    }   // End Class GdiPlus
}
