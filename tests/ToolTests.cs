using System;
using System.Drawing;
using System.IO;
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
    }
}
