namespace ZenviNo
{
    partial class UI_CamerBase
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tbx_imagePath = new System.Windows.Forms.TextBox();
            this.tbx_imageDirectoryPath = new System.Windows.Forms.TextBox();
            this.lbl_imageName = new System.Windows.Forms.Label();
            this.lbl_imageNum = new System.Windows.Forms.Label();
            this.hWindow_Final1 = new QT.VisionWindow.HWindow_Final();
            this.SuspendLayout();
            // 
            // tbx_imagePath
            // 
            this.tbx_imagePath.Location = new System.Drawing.Point(12, 12);
            this.tbx_imagePath.Name = "tbx_imagePath";
            this.tbx_imagePath.ReadOnly = true;
            this.tbx_imagePath.Size = new System.Drawing.Size(300, 21);
            // 
            // tbx_imageDirectoryPath
            // 
            this.tbx_imageDirectoryPath.Location = new System.Drawing.Point(12, 39);
            this.tbx_imageDirectoryPath.Name = "tbx_imageDirectoryPath";
            this.tbx_imageDirectoryPath.ReadOnly = true;
            this.tbx_imageDirectoryPath.Size = new System.Drawing.Size(300, 21);
            // 
            // lbl_imageName
            // 
            this.lbl_imageName.AutoSize = true;
            this.lbl_imageName.Location = new System.Drawing.Point(12, 66);
            this.lbl_imageName.Name = "lbl_imageName";
            // 
            // lbl_imageNum
            // 
            this.lbl_imageNum.AutoSize = true;
            this.lbl_imageNum.Location = new System.Drawing.Point(250, 66);
            this.lbl_imageNum.Name = "lbl_imageNum";
            // 
            // hWindow_Final1
            // 
            this.hWindow_Final1.Location = new System.Drawing.Point(330, 12);
            this.hWindow_Final1.Name = "hWindow_Final1";
            this.hWindow_Final1.Size = new System.Drawing.Size(480, 400);
            // 
            // UI_CamerBase
            // 
            this.ClientSize = new System.Drawing.Size(822, 424);
            this.Controls.Add(this.tbx_imagePath);
            this.Controls.Add(this.tbx_imageDirectoryPath);
            this.Controls.Add(this.lbl_imageName);
            this.Controls.Add(this.lbl_imageNum);
            this.Controls.Add(this.hWindow_Final1);
            this.Name = "UI_CamerBase";
            this.Text = "采集图像";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        internal System.Windows.Forms.TextBox tbx_imagePath;
        internal System.Windows.Forms.TextBox tbx_imageDirectoryPath;
        internal System.Windows.Forms.Label lbl_imageName;
        internal System.Windows.Forms.Label lbl_imageNum;
        internal QT.VisionWindow.HWindow_Final hWindow_Final1;
    }
}
