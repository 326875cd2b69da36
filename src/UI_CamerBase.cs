using System;
using System.Linq;
using System.Windows.Forms;
using Kintai.VisionCore;

namespace ZenviNo
{
    public partial class UI_CamerBase : Form
    {
        private static UI_CamerBase _instance;

        private CamerBasedll camerBase;

        private Operatetool operatetool = new Operatetool();

        public static UI_CamerBase Instance
        {
            get
            {
                if (_instance == null || _instance.IsDisposed)
                    _instance = new UI_CamerBase();
                return _instance;
            }
        }

        public UI_CamerBase()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The host hands the form the tool it edits; the controls show the tool's current values.
        /// </summary>
        public void SetTool(CamerBasedll tool)
        {
            cmb_DeviceName.Items.AddRange(CamerProject.Instance.AcqDeviceList.Select(c => c.m_CamName).ToArray());
            camerBase = tool;
            tbx_imagePath.Text = tool.imagePath;
            tbx_imageDirectoryPath.Text = tool.imageDirectoryPath;
            lbl_imageName.Text = tool.currentImageName;
            lbl_imageNum.Text = tool.L_imageFiles.Count + "张";
            cmb_imageSourceMode.SelectedIndex = (int)tool.imageSourceMode;
            cmb_DeviceName.SelectedItem = tool.DeviceName;
            chk_AutoCamer.Checked = tool.AutoCamer;
            chk_Usumodeldata.Checked = tool.Usumodeldata;
            nud_ExposureTime.Value = (decimal)tool.ExposureTime;
            nud_GainTime.Value = (decimal)tool.GainTime;
            chk_SaveImage.Checked = tool.SaveImage;
            tbx_imageSavePath.Text = tool.imageSavePath;
            tbx_Beforimgstr.Text = tool.Beforimgstr;
            tbx_Lastimgstr.Text = tool.Lastimgstr;
            cmb_rotaimg.SelectedIndex = (int)tool.rotaimg;
            chk_bTileImage.Checked = tool.bTileImage;
            nud_numImage.Value = tool.numImage;
            nud_numTileImage.Value = tool.numTileImage;
            chk_bReCapture.Checked = tool.bReCapture;
            nud_timeout.Value = tool.timeout;
            nud_reCaptureNum.Value = tool.reCaptureNum;
            chk_checkImgphi.Checked = tool.checkImgphi;
            nud_ImgPhi.Value = (decimal)tool.ImgPhi;
            chk_Distrocalibcheck.Checked = tool.Distrocalibcheck;
            tbx_Distorcalibmodel.Text = tool.Distorcalibmodel;
        }

        private void btn_selectImage_Click(object sender, EventArgs e)
        {
            operatetool.selectpath(camerBase);
        }

        private void btn_selectDirectory_Click(object sender, EventArgs e)
        {
            operatetool.SelectImageDirectory(camerBase);
        }

        private void btn_last_Click(object sender, EventArgs e)
        {
            operatetool.lastpart(camerBase);
        }

        private void btn_next_Click(object sender, EventArgs e)
        {
            operatetool.nextpart(camerBase);
        }

        private void chk_RGBToGray_CheckedChanged(object sender, EventArgs e)
        {
            operatetool.RGBToGray = chk_RGBToGray.Checked;
        }

        private void btn_run_Click(object sender, EventArgs e)
        {
            camerBase.ExeModule();
        }

        private void cmb_imageSourceMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            camerBase.imageSourceMode = (ImageSourceMode)cmb_imageSourceMode.SelectedIndex;
        }

        private void cmb_DeviceName_SelectedIndexChanged(object sender, EventArgs e)
        {
            camerBase.DeviceName = (string)cmb_DeviceName.SelectedItem;
        }

        private void chk_AutoCamer_CheckedChanged(object sender, EventArgs e)
        {
            camerBase.AutoCamer = chk_AutoCamer.Checked;
        }

        private void chk_Usumodeldata_CheckedChanged(object sender, EventArgs e)
        {
            camerBase.Usumodeldata = chk_Usumodeldata.Checked;
        }

        private void nud_ExposureTime_ValueChanged(object sender, EventArgs e)
        {
            camerBase.ExposureTime = (double)nud_ExposureTime.Value;
        }

        private void nud_GainTime_ValueChanged(object sender, EventArgs e)
        {
            camerBase.GainTime = (double)nud_GainTime.Value;
        }

        private void chk_SaveImage_CheckedChanged(object sender, EventArgs e)
        {
            camerBase.SaveImage = chk_SaveImage.Checked;
        }

        private void tbx_imageSavePath_TextChanged(object sender, EventArgs e)
        {
            camerBase.imageSavePath = tbx_imageSavePath.Text;
        }

        private void tbx_Beforimgstr_TextChanged(object sender, EventArgs e)
        {
            camerBase.Beforimgstr = tbx_Beforimgstr.Text;
        }

        private void tbx_Lastimgstr_TextChanged(object sender, EventArgs e)
        {
            camerBase.Lastimgstr = tbx_Lastimgstr.Text;
        }

        private void cmb_rotaimg_SelectedIndexChanged(object sender, EventArgs e)
        {
            camerBase.rotaimg = (IMG_Rotate)cmb_rotaimg.SelectedIndex;
        }

        private void chk_bTileImage_CheckedChanged(object sender, EventArgs e)
        {
            camerBase.bTileImage = chk_bTileImage.Checked;
        }

        private void nud_numImage_ValueChanged(object sender, EventArgs e)
        {
            camerBase.numImage = (int)nud_numImage.Value;
        }

        private void nud_numTileImage_ValueChanged(object sender, EventArgs e)
        {
            camerBase.numTileImage = (int)nud_numTileImage.Value;
        }

        private void chk_bReCapture_CheckedChanged(object sender, EventArgs e)
        {
            camerBase.bReCapture = chk_bReCapture.Checked;
        }

        private void nud_timeout_ValueChanged(object sender, EventArgs e)
        {
            camerBase.timeout = (int)nud_timeout.Value;
        }

        private void nud_reCaptureNum_ValueChanged(object sender, EventArgs e)
        {
            camerBase.reCaptureNum = (int)nud_reCaptureNum.Value;
        }

        private void chk_checkImgphi_CheckedChanged(object sender, EventArgs e)
        {
            camerBase.checkImgphi = chk_checkImgphi.Checked;
        }

        private void nud_ImgPhi_ValueChanged(object sender, EventArgs e)
        {
            camerBase.ImgPhi = (double)nud_ImgPhi.Value;
        }

        private void chk_Distrocalibcheck_CheckedChanged(object sender, EventArgs e)
        {
            camerBase.Distrocalibcheck = chk_Distrocalibcheck.Checked;
        }

        private void tbx_Distorcalibmodel_TextChanged(object sender, EventArgs e)
        {
            camerBase.Distorcalibmodel = tbx_Distorcalibmodel.Text;
        }
    }
}
