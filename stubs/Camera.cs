// Stand-in for a camera device of the platform (CamerBase): it takes its frames from the image files
// of a folder, in name order, cycling. Trigger ON delivers one frame per capture at once; trigger OFF
// free-runs: a capture starts a background thread that delivers the folder's frames one by one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using HalconDotNet;

namespace Kintai.VisionCore
{
    public class CamerBase
    {
        private static readonly string[] imageExtensions = { ".jpg", ".bmp", ".png", ".tif", ".tiff" };

        private readonly string folder;
        private int nextFrame;

        public string m_CamName;
        public bool m_bConnected;
        public double m_ExposeTime;
        public double m_Gain;
        public int _TrigerMode;
        public AutoResetEvent eventWait = new AutoResetEvent(false);
        public List<HImage> Listimg = new List<HImage>();
        public HImage m_Image;
        public HImage m_Imagegray;

        public CamerBase(string name, string folder)
        {
            m_CamName = name;
            this.folder = folder;
            m_bConnected = Directory.Exists(folder);
        }

        public void SetTriggerMode(TRIGGER_MODE mode)
        {
            _TrigerMode = mode == TRIGGER_MODE.ON ? 1 : 0;
        }

        public bool CaptureImage(bool auto, float exposure, float gain)
        {
            m_ExposeTime = exposure;
            m_Gain = gain;
            return CaptureImage(auto);
        }

        public bool CaptureImage(bool auto)
        {
            if (!m_bConnected)
                return false;
            string[] frames = Directory.GetFiles(folder).Where(f => imageExtensions.Contains(Path.GetExtension(f).ToLower()))
                .OrderBy(f => f, StringComparer.Ordinal).ToArray();
            if (frames.Length == 0)
                return false;
            if (_TrigerMode == 1)
            {
                Deliver(frames);
                return true;
            }
            new Thread(() =>
            {
                foreach (string _ in frames)
                {
                    Thread.Sleep(20);
                    Deliver(frames);
                }
            }) { IsBackground = true }.Start();
            return true;
        }

        private void Deliver(string[] frames)
        {
            HImage frame = new HImage();
            frame.ReadImage(frames[nextFrame++ % frames.Length]);
            lock (Listimg)
                Listimg.Add(frame);
            m_Image = frame;
            eventWait.Set();
        }
    }
}
