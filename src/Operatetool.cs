/*
 * Loads images from disk into a HALCON display window, either one chosen file or a folder whose
 * image files are then stepped through. Each method writes its choices into the passed
 * CamerBasedll object (path, file list, current index and name) and into the text boxes and labels
 * of the UI_CamerBase singleton. It then reads the image and, when RGBToGray is set, turns a
 * three-channel image to gray. The image is wrapped in an HImageEX tagged Gray8 for byte pixels
 * and Gray16 otherwise, and shown. SelectImageDirectory fills the list and index that nextpart and
 * lastpart move through, and every failure is logged instead of thrown.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using QT.Common;
using static QT.VisionWindow.WindowPresenter.DrawSelectAreaAndExcutePresenter;
using QT.VisionWindow;

namespace ZenviNo
{
    [Serializable]
    public class Operatetool
    {
        public List<string> L_imageFiles = new List<string>();
        /// <summary>
        /// When true, each load path converts an image with exactly three channels to a single gray
        /// channel before display; images with any other channel count pass through unchanged.
        /// </summary>
        public bool RGBToGray = false;

        /// <summary>
        /// On OK, the chosen path is stored on camerbased and in the path text box before the read,
        /// and then the image is displayed; cancelling changes nothing. It leaves the folder list
        /// and current index untouched, so nextpart and lastpart keep stepping through the folder.
        /// </summary>
        internal void selectpath(CamerBasedll camerbased)//设置图像文件
        {
            try
            {
                HImageEX MyImage = new HImageEX();         
                OpenFileDialog OpenFileDialog1 = new OpenFileDialog(); //实例化弹出的文件选择窗口
                OpenFileDialog1.Title = "请选择图像文件路径";
                // The first filter entry, *.*, is the default, so any file can be picked; a file
                // HALCON cannot read fails in ReadImage and is logged by the inner catch.
                OpenFileDialog1.Filter = "图像文件(*.*)|*.*|图像文件(*.png)|*.png|图像文件(*.jpg)|*.jpg|图像文件(*.tif)|*.tif|图像文件(*.tiff)|*.tiff";
                if (OpenFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    camerbased.imagePath = OpenFileDialog1.FileName;
                    UI_CamerBase.Instance.tbx_imagePath.Text = OpenFileDialog1.FileName;
                    HObject Image1 = new HObject();                            
                    try
                    {
                        HOperatorSet.ReadImage(out Image1, OpenFileDialog1.FileName);
                        if (RGBToGray)
                        {
                            HTuple channels;
                            HOperatorSet.CountChannels(Image1, out channels);
                            // The channel count is compared as a whole; a one- or four-channel
                            // image skips the conversion and keeps its channels.
                            if (channels == 3)
                                HOperatorSet.Rgb1ToGray(Image1, out Image1);
                        }

                        // The HImageEX gets a clone of the image, and the pixel type is then read
                        // from Image1 itself.
                        MyImage = HImageEX.Instance(Image1.Clone());                   
                        HTuple htuple = new HTuple();
                        HOperatorSet.GetImageType(Image1, out htuple);
                        // Only the "byte" type maps to Gray8; every other pixel type, such as
                        // uint2 but also real or int4, is tagged Gray16.
                        if (htuple == "byte")
                        {
                            MyImage.Format = Format.Gray8;
                        }
                        else
                        {
                            MyImage.Format = Format.Gray16;
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed read or conversion is logged; the path field and text box were
                        // already updated above, so they name the file that could not be shown.
                        Log.SaveError(e);
                        return;
                    }
                    
                    // Display runs outside the inner try, so a failure here is caught and logged
                    // by the outer catch instead.
                    UI_CamerBase.Instance.hWindow_Final1.HobjectToHimage(MyImage);
                }
            }
            catch (Exception e)
            {
                Log.SaveError(e);
            }

        }

        /// <summary>
        /// Opens a folder dialog that starts at the previously chosen folder if it still exists. On
        /// OK, it rebuilds the file list from that folder and shows the first image.
        /// </summary>
        internal void SelectImageDirectory(CamerBasedll camerbased)
        {
            try
            {//图像文件夹
                FolderBrowserDialog fbd_imageDirectory = new FolderBrowserDialog();
                if (Directory.Exists(camerbased.imageDirectoryPath))
                    fbd_imageDirectory.SelectedPath = camerbased.imageDirectoryPath;
                fbd_imageDirectory.Description = "请选择图像文件夹路径";
                if (fbd_imageDirectory.ShowDialog() == DialogResult.OK)
                {
                    camerbased.imageDirectoryPath = fbd_imageDirectory.SelectedPath;
                    UI_CamerBase.Instance.tbx_imageDirectoryPath.Text = fbd_imageDirectory.SelectedPath;
                    // The existing list is emptied or a new one created, so entries from an
                    // earlier folder never remain mixed in.
                    if (camerbased.L_imageFiles != null)
                        camerbased.L_imageFiles.Clear();
                    else
                        camerbased.L_imageFiles = new List<string>();
                    // Only files directly in the folder are listed, not those in subfolders, and
                    // the list keeps the order Directory.GetFiles returns them in.
                    string[] files = Directory.GetFiles(fbd_imageDirectory.SelectedPath);
                    for (int i = 0; i < files.Length; i++)
                    {
                        FileInfo fileInfo = new FileInfo(files[i]);
                        // The extension is matched only in all-lower or all-upper form, so a file
                        // ending in ".Jpg" is skipped. Unlike the single-file dialog's filter,
                        // ".bmp" is accepted here.
                        if (fileInfo.Extension == ".jpg" || fileInfo.Extension == ".bmp" || fileInfo.Extension == ".png" ||
                            fileInfo.Extension == ".tif" || fileInfo.Extension == ".tiff" || fileInfo.Extension == ".JPG" ||
                            fileInfo.Extension == ".BMP" || fileInfo.Extension == ".PNG" || fileInfo.Extension == ".TIF" ||
                            fileInfo.Extension == ".TIFF")
                            camerbased.L_imageFiles.Add(files[i]);
                    }
                    // With no matching files, nothing is displayed, the index and name keep their
                    // old values, and only the count label changes, to 0.
                    if (camerbased.L_imageFiles.Count > 0)
                    {
                        HImage image = new HImage();
                        HImageEX MyImage = new HImageEX();
                        try
                        {
                            image.ReadImage(camerbased.L_imageFiles[0]);
                            if (RGBToGray)
                            {
                                HTuple channels = image.CountChannels();
                                if (channels == 3)
                                    image = image.Rgb1ToGray();
                            }
                            MyImage = HImageEX.Instance(image.Clone());
                            HTuple htuple = new HTuple();
                            HOperatorSet.GetImageType(image, out htuple);
                            if (htuple == "byte")
                            {
                                MyImage.Format = Format.Gray8;
                            }
                            else
                            {
                                MyImage.Format = Format.Gray16;
                            }
                        }
                        catch (Exception e)
                        {
                            // As in the other methods, a failed read of the first file is logged
                            // and returns, after the folder path, list and path text box have
                            // already been updated.
                            Log.SaveError(e);
                            return;
                        }
                        // The index is reset only after the first file reads successfully, so the
                        // next call to nextpart shows index 1. After a failed read, the old index
                        // stays, and it may lie past the end of the new list.
                        camerbased.currentImageIndex = 0;
                        camerbased.currentImageName = Path.GetFileName(camerbased.L_imageFiles[0]);
                        UI_CamerBase.Instance.lbl_imageName.Text = camerbased.currentImageName;
                        UI_CamerBase.Instance.hWindow_Final1.HobjectToHimage(MyImage);
                    }
                    // The count label is set after every confirmed dialog, even for zero files,
                    // but a failed read of the first file returns before reaching it.
                    UI_CamerBase.Instance.lbl_imageNum.Text = camerbased.L_imageFiles.Count.ToString() + "张";
                }

            }
            catch (Exception e)
            {
                Log.SaveError(e);
            }
        }

        //下一张
        public void nextpart(CamerBasedll camerbased)
        {
            try
            {
                // Image1 starts as an empty object, and ReadImage below replaces it.
                HObject Image1;
                HImageEX MyImage = new HImageEX();
                HOperatorSet.GenEmptyObj(out Image1);

                // Stepping past the last file wraps to the first: with 5 files, index 4 becomes 0.
                // If the list is empty, Count-1 is -1, the index becomes 0, and reading element 0
                // throws, which the inner catch logs before any label changes.
                camerbased.currentImageIndex = camerbased.currentImageIndex + 1;
                // If camerbased or its file list is null, this comparison throws, and the outer
                // catch logs it before the index is stored.
                if (camerbased.currentImageIndex > camerbased.L_imageFiles.Count-1)
                {
                    camerbased.currentImageIndex = 0;
                }
                try
                {
                    // The index is already stored before this read, so if the file fails to load,
                    // the failure is logged, the stored index points at the failed file and the name
                    // label still shows the previous one.
                    HOperatorSet.ReadImage(out Image1, camerbased.L_imageFiles[camerbased.currentImageIndex]);

                    // The same conversion and format tagging as in selectpath: three channels go
                    // to gray, and byte pixels give Gray8, anything else Gray16.
                    if (RGBToGray)
                    {
                        HTuple channels;
                        HOperatorSet.CountChannels(Image1, out channels);
                        if (channels == 3)
                            HOperatorSet.Rgb1ToGray(Image1, out Image1);
                    }
                    MyImage = HImageEX.Instance(Image1.Clone());
                    HTuple htuple = new HTuple();
                    HOperatorSet.GetImageType(Image1, out htuple);
                    if (htuple == "byte")
                    {
                        MyImage.Format = Format.Gray8;
                    }
                    else
                    {
                        MyImage.Format = Format.Gray16;
                    }
                }
                catch (Exception e)
                {
                    Log.SaveError(e);
                    return;
                }
               
                // The name and the labels change only after a successful read, so they never name
                // a file that failed to load.
                camerbased.currentImageName = Path.GetFileName(camerbased.L_imageFiles[camerbased.currentImageIndex]);
                UI_CamerBase.Instance.lbl_imageName.Text = camerbased.currentImageName;
                // The count is refreshed on each step, so the label follows the list even if it
                // was changed since the folder was chosen.
                UI_CamerBase.Instance.lbl_imageNum.Text = camerbased.L_imageFiles.Count.ToString() + "张";
                // Display failures fall outside the inner try and are logged by the outer catch,
                // after the labels have already been updated.
                UI_CamerBase.Instance.hWindow_Final1.HobjectToHimage(MyImage);
            }
            catch (Exception e)
            {

                Log.SaveError(e);
            }
        }

        //上一张
        public void lastpart(CamerBasedll camerbased)
        {
            try
            {
                HObject Image1;
                HImageEX MyImage = new HImageEX();
                HOperatorSet.GenEmptyObj(out Image1);

                // Stepping before the first file wraps to the last: with 5 files, index 0 becomes
                // 4. With an empty list the index becomes -1, and the read throws into the inner
                // catch, which logs it.
                camerbased.currentImageIndex = camerbased.currentImageIndex - 1;
                if (camerbased.currentImageIndex < 0)
                    camerbased.currentImageIndex = camerbased.L_imageFiles.Count - 1;
                try
                {
                    // The index is stored before this read, so a failure leaves it pointing at the
                    // unreadable file while the name label still shows the previous one.
                    HOperatorSet.ReadImage(out Image1, camerbased.L_imageFiles[camerbased.currentImageIndex]);

                    if (RGBToGray)
                    {
                        HTuple channels;
                        HOperatorSet.CountChannels(Image1, out channels);
                        if (channels == 3)
                            HOperatorSet.Rgb1ToGray(Image1, out Image1);
                    }
                    MyImage = HImageEX.Instance(Image1.Clone());
                    HTuple htuple = new HTuple();
                    HOperatorSet.GetImageType(Image1, out htuple);
                    // Only "byte" pixels give Gray8; any other type is tagged Gray16.
                    if (htuple == "byte")
                    {
                        MyImage.Format = Format.Gray8;
                    }
                    else
                    {
                        MyImage.Format = Format.Gray16;
                    }
                }
                catch (Exception e)
                {
                    Log.SaveError(e);
                    return;
                }
                // Reached only after a successful read, so the stored name always matches the
                // displayed file.
                camerbased.currentImageName = Path.GetFileName(camerbased.L_imageFiles[camerbased.currentImageIndex]);
                UI_CamerBase.Instance.lbl_imageName.Text = camerbased.currentImageName;
                UI_CamerBase.Instance.lbl_imageNum.Text = camerbased.L_imageFiles.Count.ToString() + "张";
                UI_CamerBase.Instance.hWindow_Final1.HobjectToHimage(MyImage);
                
            }
            catch (Exception e)
            {
                Log.SaveError(e);
            }
        }

    }
}
