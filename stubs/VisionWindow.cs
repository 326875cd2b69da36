// Stand-in for the platform's display and logging libraries (QT.VisionWindow, QT.Common): the image
// wrapper HImageEX, the image window HWindow_Final (a control that paints the image it is given) and
// the log, which writes to the console.
using System;
using System.Drawing;
using System.Windows.Forms;
using HalconDotNet;

namespace QT.VisionWindow
{
    public enum Format
    {
        Gray8,
        Gray16,
        Mono8,
        Unknown
    }

    public class HImageEX : HImage
    {
        public Format Format;

        public string Distorcalibmodel;

        public static HImageEX Instance(HObject image)
        {
            HImageEX ex = new HImageEX();
            ex.Planes.AddRange(image.Planes);
            return ex;
        }
    }

    public class HWindow_Final : Control
    {
        public Bitmap Shown { get; private set; }

        public HWindow_Final()
        {
            BackColor = Color.Black;
            DoubleBuffered = true;
        }

        public void HobjectToHimage(HObject image)
        {
            Bitmap old = Shown;
            Shown = image != null && image.IsInitialized() ? image.Planes[0].ToBitmap() : null;
            old?.Dispose();
            Invalidate();
        }

        public void ClearWindow()
        {
            HobjectToHimage(null);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Shown == null)
                return;
            float scale = Math.Min((float)Width / Shown.Width, (float)Height / Shown.Height);
            e.Graphics.DrawImage(Shown, 0, 0, Shown.Width * scale, Shown.Height * scale);
        }
    }

    public class WindowPresenter
    {
        public class DrawSelectAreaAndExcutePresenter
        {
        }
    }
}

namespace QT.Common
{
    public static class Log
    {
        public static void SaveError(Exception e)
        {
            Console.WriteLine("[错误] " + e);
        }

        public static void SaveOperaLog(string message, string type)
        {
            Console.WriteLine("[" + type + "] " + message);
        }
    }
}
