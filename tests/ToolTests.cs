using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using HalconDotNet;
using Kintai.VisionCore;
using VisionApplication;
using Xunit;
using ZenviNo;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ToolTests
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ToolTests()
        {
            Directory.CreateDirectory(dir);
        }

        private string MakeImage(string name, int width = 64, int height = 48)
        {
            string file = Path.Combine(dir, name);
            using (Bitmap bmp = new Bitmap(width, height))
                bmp.Save(file);
            return file;
        }

        /// <summary>A tool put into its own job, as the host does.</summary>
        private static CamerBasedll ToolInJob(ImageSourceMode mode)
        {
            CamerBasedll tool = new CamerBasedll { imageSourceMode = mode, jobName = Guid.NewGuid().ToString("N") };
            tool.ModuleParam = new ModuleParam { ProjectID = 1, ModuleName = "采集图像", IsUse = true };
            new Cthread(tool.jobName).L_toolList.Add(tool);
            return tool;
        }

        private static void SelectJob(CamerBasedll tool)
        {
            UI_Tool.M_instance.jobView.SelectedNode = UI_Tool.M_instance.jobView.Nodes.Add(tool.jobName);
        }

        private class CountingTool : ToolBase
        {
            public int runs;

            public override bool ExeModule()
            {
                runs++;
                return true;
            }
        }

        /// <summary>The only camera the host lists: "Cam1", on this test's folder.</summary>
        private CamerBase Camera()
        {
            CamerProject.Instance.AcqDeviceList.Clear();
            CamerBase camera = new CamerBase("Cam1", dir);
            CamerProject.Instance.AcqDeviceList.Add(camera);
            return camera;
        }

        private static string Console(Action action)
        {
            TextWriter console = System.Console.Out;
            StringWriter captured = new StringWriter();
            System.Console.SetOut(captured);
            try
            {
                action();
            }
            finally
            {
                System.Console.SetOut(console);
            }
            return captured.ToString();
        }

        private static (int, int) Size(HImage image)
        {
            image.GetImageSize(out int width, out int height);
            return (width, height);
        }

        [Fact]
        public void ImageModePublishesTheImageAndItsSize()
        {
            CamerBasedll tool = ToolInJob(ImageSourceMode.图片模式);
            tool.imagePath = MakeImage("one.png");
            Assert.True(tool.ExeModule());
            Assert.Equal(64, tool.Outputs["图像宽度"]);
            Assert.Equal(48, tool.Outputs["图像高度"]);
            Assert.Equal(24, tool.Outputs["图像中心行坐标"]);
            Assert.Equal(32, tool.Outputs["图像中心列坐标"]);
            Assert.Equal(true, tool.Outputs["模块运行状态"]);
            Assert.Single(tool.GetJoeName().ResultsDic["采集图像"]);

            tool.imagePath = Path.Combine(dir, "missing.png");
            Assert.False(tool.ExeModule());
        }

        [Fact]
        public void FolderModeStepsThroughTheImagesAndTiles()
        {
            MakeImage("a.png");
            MakeImage("b.png");
            File.WriteAllText(Path.Combine(dir, "note.txt"), "");
            CamerBasedll tool = ToolInJob(ImageSourceMode.文件夹模式);
            tool.imageDirectoryPath = dir;
            Assert.True(tool.ExeModule());
            Assert.Equal("b.png", tool.currentImageName);
            Assert.True(tool.ExeModule());
            Assert.Equal("a.png", tool.currentImageName);
            Assert.Equal(2, tool.L_imageFiles.Count);

            tool.bTileImage = true;
            tool.numImage = 2;
            tool.numTileImage = 2;
            Assert.True(tool.ExeModule());
            tool.HImage.GetImageSize(out int width, out int height);
            Assert.Equal(128, width);
            Assert.Equal(48, height);
        }
    
        [Fact]
        public void TriggeredCameraPublishesItsFrame()
        {
            CamerBase camera = Camera();
            camera.m_Imagegray = new HImage();
            camera.m_Imagegray.ReadImage(MakeImage("frame.png", 40, 30));
            CamerBasedll tool = ToolInJob(ImageSourceMode.相机模式);
            tool.AutoCamer = true;
            tool.DeviceName = "Cam1";
            Assert.True(tool.ExeModule());
            Assert.Equal(1, tool.m_AcqDevice._TrigerMode);
            Assert.Equal((40, 30), Size(tool.HImage));
            Assert.Same(camera.m_Imagegray, tool.Outputs["灰度图像"]);

            tool.DeviceName = "Cam2";
            Assert.Contains("未连接相机", Console(() => Assert.False(tool.ExeModule())));
            Assert.True(camera.m_Image.IsInitialized());
        }

        [Fact]
        public void FreeRunningCameraTilesItsFramesAndMarksTheBatchStart()
        {
            MakeImage("a.png");
            MakeImage("b.png");
            Camera().SetTriggerMode(TRIGGER_MODE.ON);
            int flystatic = 0;
            Project.Flystatic = (id, first) => flystatic++;
            CamerBasedll tool = ToolInJob(ImageSourceMode.相机模式);
            tool.DeviceName = "Cam1";
            tool.bTileImage = true;
            tool.numImage = 2;
            tool.numTileImage = 2;
            Assert.True(tool.ExeModule());
            Assert.Equal(0, tool.m_AcqDevice._TrigerMode);
            Assert.Equal((128, 48), Size(tool.HImage));
            Assert.Equal(1, flystatic);

            // The camera's frames are held back, so none arrives.
            lock (tool.m_AcqDevice.Listimg)
            {
                Task<bool> run = Task.Run(() => tool.ExeModule());
                Assert.True(run.Wait(10000));
                Assert.False(run.Result);
            }
        }

        [Fact]
        public void BatchIsSavedRotatedAndAShortBatchIsReported()
        {
            MakeImage("frame.png", 40, 30);
            Camera();
            bool? saved = null;
            ManualResetEvent answered = new ManualResetEvent(false);
            Project.SaveImg = (id, all) => { saved = all; answered.Set(); };
            CamerBasedll tool = ToolInJob(ImageSourceMode.相机模式);
            tool.AutoCamer = true;
            tool.DeviceName = "Cam1";
            tool.SaveImage = true;
            tool.MaxQueue = 2;
            tool.imageSavePath = Path.Combine(dir, "save");
            Directory.CreateDirectory(tool.imageSavePath);
            tool.Beforimgstr = "a";
            tool.Lastimgstr = "b";
            tool.rotaimg = IMG_Rotate.顺时针90度;
            Assert.True(tool.ExeModule());
            Assert.True(tool.ExeModule());
            Assert.True(answered.WaitOne(5000));
            Assert.True(saved);
            foreach (string name in new[] { "a0b.jpg", "a1b.jpg" })
            {
                HImage image = new HImage();
                image.ReadImage(Path.Combine(tool.imageSavePath, name));
                Assert.Equal((30, 40), Size(image));
            }

            tool.MaxQueue = 3;
            Assert.Contains(tool.jobName + "丢图", Console(() => tool.ClearQueue()));

            // A write that takes longer than five seconds is still reported.
            string slow = Path.Combine(tool.imageSavePath, "a0b.jpg");
            File.Delete(slow);
            Process.Start("mkfifo", slow).WaitForExit();
            answered.Reset();
            tool.MaxQueue = 1;
            Assert.True(tool.ExeModule());
            Assert.False(answered.WaitOne(6000));
            using (FileStream reader = new FileStream(slow, FileMode.Open, FileAccess.Read))
                reader.CopyTo(Stream.Null);
            Assert.True(answered.WaitOne(5000));
        }

        [Fact]
        public void ClearimageCacheDeletesTheBatchFilesAndSubfolders()
        {
            CamerBasedll tool = ToolInJob(ImageSourceMode.相机模式);
            tool.imageSavePath = dir;
            tool.Beforimgstr = "a";
            tool.Lastimgstr = "b";
            MakeImage("a0b.jpg");
            MakeImage("other.jpg");
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            Assert.True(tool.ClearimageCache());
            Assert.False(File.Exists(Path.Combine(dir, "a0b.jpg")));
            Assert.False(Directory.Exists(Path.Combine(dir, "sub")));
            Assert.True(File.Exists(Path.Combine(dir, "other.jpg")));
        }

        [Fact]
        public void RestoredToolGetsDefaultsAndItsCameraFromMoudelJson()
        {
            CamerBase camera = Camera();
            CamerBasedll tool = ToolInJob(ImageSourceMode.相机模式);
            tool.reCaptureNum = 0;
            string json = Path.Combine(Configuration.Systempath, "Moudel.json");
            File.WriteAllText(json, "{\"Camlist\": {\"projectname\": \"fenbezo\", \"camlist\": \"1,Cam1\"}}");
            try
            {
                MemoryStream stream = new MemoryStream();
                new BinaryFormatter().Serialize(stream, tool);
                stream.Position = 0;
                CamerBasedll restored = (CamerBasedll)new BinaryFormatter().Deserialize(stream);
                Assert.Equal(2, restored.reCaptureNum);
                Assert.Equal("Cam1", restored.DeviceName);
                Assert.Same(camera, restored.m_AcqDevice);
            }
            finally
            {
                File.Delete(json);
            }
        }
    
        [Fact]
        public void PublishedImageIsRotatedAndTheDistortionToolRuns()
        {
            CamerBasedll tool = ToolInJob(ImageSourceMode.图片模式);
            tool.imagePath = MakeImage("one.png");
            tool.checkImgphi = true;
            tool.ImgPhi = 90;
            tool.Distrocalibcheck = true;
            tool.Distorcalibmodel = "畸变校正";
            CountingTool calibration = new CountingTool();
            calibration.ModuleParam = new ModuleParam { ModuleName = "畸变校正", IsUse = true };
            tool.GetJoeName().L_toolList.Add(calibration);
            SelectJob(ToolInJob(ImageSourceMode.图片模式));
            Assert.True(tool.ExeModule());
            Assert.Equal((48, 64), Size(tool.HImage));
            Assert.Equal(64, tool.Outputs["图像宽度"]);
            Assert.Equal(1, calibration.runs);
        }

        [Fact]
        public void StepsThroughTheListedImagesBothWays()
        {
            CamerBasedll tool = ToolInJob(ImageSourceMode.文件夹模式);
            tool.L_imageFiles.AddRange(new[] { MakeImage("a.png"), MakeImage("b.png"), MakeImage("c.png") });
            Operatetool operatetool = new Operatetool();
            operatetool.nextpart(tool);
            Assert.Equal("b.png", UI_CamerBase.Instance.lbl_imageName.Text);
            operatetool.nextpart(tool);
            operatetool.nextpart(tool);
            Assert.Equal(0, tool.currentImageIndex);
            operatetool.lastpart(tool);
            Assert.Equal(2, tool.currentImageIndex);
            Assert.Equal("c.png", UI_CamerBase.Instance.lbl_imageName.Text);
        }

        [Fact]
        public void RunShowsInTheFormWhileItIsOpenElseInTheMainWindow()
        {
            CamerBasedll tool = ToolInJob(ImageSourceMode.图片模式);
            tool.imagePath = MakeImage("one.png");
            SelectJob(tool);
            UI_CamerBase.Instance.SetTool(tool);
            UI_CamerBase.Instance.Show();
            try
            {
                Assert.True(tool.ExeModule());
                Assert.NotNull(UI_CamerBase.Instance.hWindow_Final1.Shown);
            }
            finally
            {
                UI_CamerBase.Instance.Close();
            }
            Solution.starfrom = true;
            ToolBase.MainImageWindow.hwc_imageWindow.ClearWindow();
            Assert.True(tool.ExeModule());
            Assert.NotNull(ToolBase.MainImageWindow.hwc_imageWindow.Shown);
        }
    }
}
