/*
 * Acquires one image per run for a vision job, from a connected camera, a single image file, or
 * the next file in a folder, and publishes it with its size and centre as module outputs when it
 * holds a valid image. In camera mode ExeModule drains the device's frame buffer, optionally
 * rotates copies and hands them to EnqueueImageForSavingAsync. That method collects frames until
 * MaxQueue is reached, then writes the whole batch as JPEG files through SaveImageAsync, which
 * reports through Project.SaveImg whether enough files were written. ClearQueue and
 * ClearimageCache reset the batch state and check or empty the save folder between cycles. Caches
 * and locks are not serialized, so OnDeserializedMethod must rebuild them, and it may bind the
 * camera from a JSON device list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using HalconDotNet;
using Kintai.VisionandPlc.Extension;
using Kintai.VisionCore;
using Microsoft.Extensions.Logging;
using QT.Common;
using QT.VisionWindow;
using VisionApplication;

namespace ZenviNo
{
	/// <summary>
	/// Only fields without [NonSerialized] persist, so settings such as exposure, rotation, tiling
	/// and retry limits survive a reload while buffers and locks do not.
	/// </summary>
	[Serializable]
	[Category("模块列表")]
	[DisplayName("采集图像")]
	public class CamerBasedll : ToolBase
	{
		/// <summary>
		/// When true, each capture passes ExposureTime and GainTime to the camera; otherwise the
		/// CaptureImage overload without exposure and gain is called.
		/// </summary>
		public bool Usumodeldata = false;
		public double ExposureTime = 3000.0;
		public double GainTime = 0.0;
		/// <summary>
		/// When true, the final HImage is rotated by ImgPhi with bilinear interpolation after
		/// acquisition, in every source mode.
		/// </summary>
		public bool checkImgphi = false;
		/// <summary>
		/// Filled by SearchCamer from the matched device's exposure and gain on each camera-mode
		/// run.
		/// </summary>
		internal double c_ExposureTime = 3000.0;

		internal double c_GainTime = 0.0;

		[NonSerialized]
		private CommonResult commonResult = new CommonResult();

		[NonSerialized]
		private List<CommonResult> ResultsList = new List<CommonResult>();

		/// <summary>
		/// Applied only to the copies queued for saving; the published image is not rotated by it.
		/// </summary>
		internal IMG_Rotate rotaimg = IMG_Rotate.不旋转;

		internal string imagePath = Configuration.Systempath + "\\Config\\Image\\Image.jpg";

		public string imageDirectoryPath = Configuration.Systempath + "\\Config\\Image";

		/// <summary>
		/// Position in L_imageFiles of the file read last in folder mode; it advances before each
		/// read and wraps to 0.
		/// </summary>
		public int currentImageIndex = 0;

		public string currentImageName = string.Empty;

		internal string Distorcalibmodel = string.Empty;

		private string _TriggerSource = string.Empty;

		[NonSerialized]
		private object lockread = new object();

		internal bool LoadFrom = true;

		/// <summary>
		/// When true, each acquired HImage is tagged with Distorcalibmodel, and every enabled tool
		/// in the job whose module name equals it is run at once.
		/// </summary>
		internal bool Distrocalibcheck = false;

		public List<string> L_imageFiles = new List<string>();

		internal string imageSavePath = Configuration.Systempath + "\\Config\\Image";

		/// <summary>
		/// Static, so this one lock serializes buffered (non-auto) acquisition across every
		/// instance of this module.
		/// </summary>
		[NonSerialized]
		private static object evlock = new object();

		/// <summary>
		/// Counts images handed to the save queue; ClearQueue and ClearDirectory reset it.
		/// </summary>
		[NonSerialized]
		private int indexSize = 0;

		/// <summary>
		/// Images added to imageCache since the last batch was flushed; it is compared with
		/// MaxQueue to decide when to write.
		/// </summary>
		[NonSerialized]
		private int MaxQueueSize = 0;

		[NonSerialized]
		private List<HImage> imageCache = new List<HImage>();

		/// <summary>
		/// Pending save batch, mapping file path to image; it is built when the batch fills and is
		/// read by the save methods.
		/// </summary>
		[NonSerialized]
		private Dictionary<string, HImage> imageDic = new Dictionary<string, HImage>();

		/// <summary>
		/// Prefix and suffix of saved file names; ClearDirectory and CheckDirectory match files by
		/// the same pair.
		/// </summary>
		internal string Beforimgstr = string.Empty;

		internal string Lastimgstr = string.Empty;

		/// <summary>
		/// Set when a batch write starts and cleared by ClearQueue; in AutoCamer mode, buffered
		/// frames are queued only while it is false.
		/// </summary>
		internal bool SaveStatice = false;

		internal bool SaveImage = false;

		[NonSerialized]
		private object queueLock = new object();

		[NonSerialized]
		private object indexLock = new object();

		[NonSerialized]
		private object imageCacheLock = new object();

		/// <summary>
		/// With bReCapture set, a camera-mode capture taking timeout ms or more is repeated, up to
		/// reCaptureNum extra times.
		/// </summary>
		internal bool bReCapture = false;

		internal int timeout = 250;

		internal int reCaptureNum = 1;

		/// <summary>
		/// When tiling, numImage frames are joined into one image laid out in numTileImage columns.
		/// </summary>
		internal bool bTileImage = false;

		internal int numTileImage = 1;

		internal int numImage = 1;

		[NonSerialized]
		private List<HImage> templist = new List<HImage>();

		[NonSerialized]
		private HImage image;

		[NonSerialized]
		private Cthread unitCell;

		/// <summary>
		/// Project ID to camera name, filled from the Camlist section in OnDeserializedMethod.
		/// </summary>
		[NonSerialized]
		internal Dictionary<int, string> dict = new Dictionary<int, string>();

		internal string Projectname = string.Empty;

		private string camlist = string.Empty;

		private string _ImageName;

		private string _Devicename;

		private static Thread ttt;

		public string SourceString { get; set; }

		public string m_RegImgName { get; set; }

		public string m_ImageName
		{
			get
			{
				return _ImageName;
			}
			set
			{
				_ImageName = value;
			}
		}

		/// <summary>
		/// Setting the name also resolves m_AcqDevice from the project's device list; an unknown
		/// name leaves it null.
		/// </summary>
		public string DeviceName
		{
			get
			{
				return _Devicename;
			}
			set
			{
				_Devicename = value;
				m_AcqDevice = CamerProject.Instance.AcqDeviceList.FirstOrDefault((CamerBase c) => c.m_CamName == _Devicename);
			}
		}

		/// <summary>
		/// Rebinds m_AcqDevice by DeviceName and copies the device's exposure and gain. With
		/// several matches the last one wins; with none, m_AcqDevice keeps its previous value.
		/// </summary>
		public void SearchCamer()
		{
			foreach (CamerBase item in CamerProject.Instance.AcqDeviceList)
			{
				if (item.m_CamName == DeviceName)
				{
					m_AcqDevice = item;
					c_ExposureTime = m_AcqDevice.m_ExposeTime;
					c_GainTime = m_AcqDevice.m_Gain;
				}
			}
		}

		/// <summary>
		/// Resets the in-memory batch, deletes files in path whose names match Beforimgstr and
		/// Lastimgstr, and removes every subdirectory recursively. Each delete gets up to
		/// retryCount attempts, and only an IOException waits delayMilliseconds before the next
		/// one. With the defaults, a locked file is tried three times with two 100 ms pauses.
		/// Delete failures are written to the console, not thrown.
		/// </summary>
		private void ClearDirectory(string path, int retryCount = 3, int delayMilliseconds = 100)
		{
			if (imageCache != null)
			{
				imageCache.Clear();
			}
			if (imageDic != null)
			{
				imageDic.Clear();
			}
			MaxQueueSize = 0;
			indexSize = 0;
			// A missing folder only resets the counters above; nothing is created.
			if (!Directory.Exists(path))
			{
				Console.WriteLine("Specified directory does not exist: " + path);
				return;
			}
			DirectoryInfo directoryInfo = new DirectoryInfo(path);
			FileInfo[] files = directoryInfo.GetFiles();
			foreach (FileInfo fileInfo in files)
			{
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileInfo.FullName);
				if (fileNameWithoutExtension.StartsWith(Beforimgstr) && fileNameWithoutExtension.EndsWith(Lastimgstr))
				{
					int attempt = 0;
					while (attempt < retryCount)
					{
						try
						{
							fileInfo.Delete();
							break;
						}
						catch (UnauthorizedAccessException)
						{
							Console.WriteLine("No permission to delete file: " + fileInfo.FullName);
						}
						catch (IOException)
						{
							Console.WriteLine("File is being used by another process: " + fileInfo.FullName);
							if (attempt < retryCount - 1)
							{
								Thread.Sleep(delayMilliseconds);
							}
						}
						attempt++;
					}
				}
			}
			// Subdirectories are removed whatever their names.
			DirectoryInfo[] directories = directoryInfo.GetDirectories();
			foreach (DirectoryInfo subDirectory in directories)
			{
				int attempt = 0;
				while (attempt < retryCount)
				{
					try
					{
						subDirectory.Delete(recursive: true);
						break;
					}
					catch (UnauthorizedAccessException)
					{
						Console.WriteLine("No permission to delete directory: " + subDirectory.FullName);
					}
					catch (DirectoryNotFoundException)
					{
						Console.WriteLine("Directory not found: " + subDirectory.FullName);
					}
					catch (IOException)
					{
						Console.WriteLine("Directory is being used by another process: " + subDirectory.FullName);
						if (attempt < retryCount - 1)
						{
							Thread.Sleep(delayMilliseconds);
						}
					}
					attempt++;
				}
			}
		}

		/// <summary>
		/// Adds one image to the pending batch. When the count reaches MaxQueue, each cached image
		/// gets a path in imageSavePath built from Beforimgstr, its position and Lastimgstr, and
		/// the batch is written. For example, with MaxQueue 3, prefix A and suffix B, the third
		/// call maps the images to A0B.jpg, A1B.jpg and A2B.jpg. Names come only from those fields,
		/// not from the fileName argument.
		/// </summary>
		private void EnqueueImageForSavingAsync(HImage image, string fileName)
		{
			lock (imageCacheLock)
			{
				imageCache.Add(image);
				MaxQueueSize++;
				if (MaxQueueSize >= MaxQueue)
				{
					// The previous batch's name map is discarded before the new one is built.
					imageDic.Clear();
					int index = 0;
					lock (queueLock)
					{
						foreach (HImage item in imageCache.Take(imageCache.Count))
						{
							fileName = imageSavePath + "\\" + Beforimgstr + index + Lastimgstr + ".jpg";
							imageDic.Add(fileName, item);
							index++;
						}
					}
					MaxQueueSize = 0;
					// The returned task is not awaited, so this method returns while the images
					// are still being written; only the first part of SaveImageAsync, up to its
					// first await, runs while imageCacheLock is held.
					SaveImageAsync();
					// Clearing Saveimg stops further non-auto frames from being queued until it is
					// set again.
					Saveimg = false;
				}
			}
		}

		/// <summary>
		/// Counts files matching the prefix and suffix and compares the count with MaxQueue. Fewer
		/// raises a red UI message and a log entry, more raises only a log entry, and an equal
		/// count adds nothing beyond the console line.
		/// </summary>
		private void CheckDirectory(string path)
		{
			if (!Directory.Exists(path))
			{
				Console.WriteLine("Specified directory does not exist: " + path);
				return;
			}
			string[] files = Directory.GetFiles(path);
			int count = 0;
			foreach (string file in files)
			{
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file);
				if (fileNameWithoutExtension.StartsWith(Beforimgstr) && fileNameWithoutExtension.EndsWith(Lastimgstr))
				{
					count++;
				}
			}
			if (count < MaxQueue)
			{
				UI_Out.M_instance.Output(jobName + "丢图", Color.Red);
				Log.SaveOperaLog("流程名称：" + jobName + " 数量： " + count, "缺图");
			}
			else if (count > MaxQueue)
			{
				Log.SaveOperaLog("流程名称：" + jobName + " 数量： " + count, "多图");
			}
			Console.WriteLine("Number of files starting with 'pei': " + count);
		}

		/// <summary>
		/// Writes each imageDic entry as JPEG on the calling thread and reports true to
		/// Project.SaveImg only if at least MaxQueue files were written. An error stops the loop:
		/// with MaxQueue 3 and a failure on the second file, count is 1 and false is reported.
		/// </summary>
		private void SaveImg()
		{
			int count = 0;
			try
			{
				SaveStatice = true;
				imageCache.Clear();
				try
				{
					foreach (KeyValuePair<string, HImage> item in imageDic)
					{
						item.Value.WriteImage("jpg", 0, item.Key);
						count++;
					}
					if (count >= MaxQueue)
					{
						Project.SaveImg?.Invoke(base.ModuleParam.ProjectID, true);
					}
					else
					{
						Project.SaveImg?.Invoke(base.ModuleParam.ProjectID, false);
					}
				}
				catch (Exception ex)
				{
					UI_Out.M_instance.Output("保存失败", Color.Red);
					Log.SaveError(ex);
					if (count >= MaxQueue)
					{
						Project.SaveImg?.Invoke(base.ModuleParam.ProjectID, true);
					}
					else
					{
						Project.SaveImg?.Invoke(base.ModuleParam.ProjectID, false);
					}
				}
			}
			catch (Exception exception)
			{
				UI_Out.M_instance.Output("保存失败", Color.Red);
				Log.SaveError(exception);
				if (count >= MaxQueue)
				{
					Project.SaveImg?.Invoke(base.ModuleParam.ProjectID, true);
				}
				else
				{
					Project.SaveImg?.Invoke(base.ModuleParam.ProjectID, false);
				}
			}
		}

		/// <summary>
		/// Writes the batch on a thread-pool task and waits up to 5 s for it. If the task finishes
		/// in time, the result is reported at once; otherwise a continuation reports it when the
		/// task ends. index counts files written before any error, and true is reported only when
		/// it reaches MaxQueue.
		/// </summary>
		private async Task SaveImageAsync()
		{
			try
			{
				SaveStatice = true;
				// This clear runs before the first await, so it happens while
				// EnqueueImageForSavingAsync still holds imageCacheLock.
				imageCache.Clear();
				int index = 0;
				Task saveTask = Task.Run(delegate
				{
					// An exception stops the remaining writes and is logged here, so the task
					// itself still completes normally.
					try
					{
						foreach (KeyValuePair<string, HImage> item in imageDic)
						{
							item.Value.WriteImage("jpg", 0, item.Key);
							index++;
						}
					}
					catch (Exception ex)
					{
						UI_Out.M_instance.Output("保存失败", Color.Red);
						Log.SaveError(ex);
					}
				});
				await Task.WhenAny(saveTask, Task.Delay(5000));
				if (saveTask.IsCompleted)
				{
					if (index >= MaxQueue)
					{
						Project.SaveImg?.Invoke(base.ModuleParam.ProjectID, true);
					}
					else
					{
						Project.SaveImg?.Invoke(base.ModuleParam.ProjectID, false);
					}
				}
				else
				{
					saveTask.ContinueWith(delegate(Task t)
					{
						if (t.IsCompleted)
						{
							if (index >= MaxQueue)
							{
								Project.SaveImg?.Invoke(base.ModuleParam.ProjectID, true);
							}
							else
							{
								Project.SaveImg?.Invoke(base.ModuleParam.ProjectID, false);
							}
						}
					});
				}
			}
			catch (Exception ex)
			{
				UI_Out.M_instance.Output("保存失败", Color.Red);
				Log.SaveError(ex);
			}
		}

		/// <summary>
		/// Zero values for reCaptureNum and timeout are replaced with 2 and 250 ms.
		/// </summary>
		[OnDeserialized]
		internal void OnDeserializedMethod(StreamingContext context)
		{
			// Fields marked [NonSerialized] come back null after deserialization, so every cache
			// and lock is rebuilt here before any method uses them; the static evlock is shared by
			// all instances and is kept.
			imageCache = new List<HImage>();
			imageDic = new Dictionary<string, HImage>();
			MaxQueueSize = 0;
			queueLock = new object();
			imageCacheLock = new object();
			indexLock = new object();
			lockread = new object();
			evlock = evlock ?? new object();
			templist = new List<HImage>();
			if (reCaptureNum == 0)
			{
				reCaptureNum = 2;
			}
			if (timeout == 0)
			{
				timeout = 250;
			}
			try
			{
				// The rest applies only when Moudel.json names one specific project. camlist holds
				// comma-separated ID,name pairs, so 1,CamA,2,CamB gives {1: CamA, 2: CamB}, and a
				// repeated ID overwrites the earlier one. The name for this module's project ID
				// becomes DeviceName. An odd entry count, a non-numeric ID or a missing project
				// entry throws, and the empty catch swallows it.
				MoudelJson moudelJson = new MoudelJson("Moudel.json");
				string section = "Camlist";
				Projectname = moudelJson.GetText(section, "projectname");
				if (Projectname != "fenbezo")
				{
					return;
				}
				if (dict == null)
				{
					dict = new Dictionary<int, string>();
				}
				camlist = moudelJson.GetText(section, "camlist");
				string[] entries = camlist.Split(',');
				for (int i = 0; i < entries.Length; i += 2)
				{
					int key = int.Parse(entries[i]);
					string value = entries[i + 1];
					if (dict.ContainsKey(key))
					{
						dict[key] = value;
					}
					else
					{
						dict.Add(key, value);
					}
				}
				DeviceName = dict[base.ModuleParam.ProjectID];
			}
			catch
			{
			}
		}

		/// <summary>
		/// Ends a save cycle: it stops saving, checks the save folder's file count against MaxQueue
		/// and discards the pending batch. Any exception is logged and reported as false.
		/// </summary>
		public override bool ClearQueue()
		{
			try
			{
				Saveimg = false;
				SaveStatice = false;
				CheckDirectory(imageSavePath);
				MaxQueueSize = 0;
				imageCache.Clear();
				imageDic.Clear();
				indexSize = 0;
				return true;
			}
			catch (Exception e)
			{
				Log.SaveError(e);
				return false;
			}
		}

		/// <summary>
		/// Empties the save folder and batch through ClearDirectory; an exception from listing the
		/// folder surfaces here as a red message and false.
		/// </summary>
		public override bool ClearimageCache()
		{
			try
			{
				ClearDirectory(imageSavePath);
				return true;
			}
			catch (Exception)
			{
				UI_Out.M_instance.Output("清理文件夹失败！", Color.Red);
				return false;
			}
		}

		public override bool Clearmemory()
		{
			try
			{
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Runs one acquisition: the selected source fills image, which is wrapped as HImage,
		/// optionally rotated by ImgPhi, shown, and published. Unavailable sources and read
		/// failures return false. Any other exception is logged and sets the run-state output to
		/// false.
		/// </summary>
		public override bool ExeModule()
		{
			try
			{
				// Published outputs hold clones, so disposing last run's image here does not
				// affect them.
				image?.Dispose();
				image = new HImage();
				if (HImage == null)
				{
					HImage = new HImageEX();
				}
				DelectOutput();
				switch (imageSourceMode)
				{
				case ImageSourceMode.相机模式:
				{
					// The device is looked up on every run, so a change of DeviceName or of the
					// device list takes effect on the next run.
					SearchCamer();
					if (m_AcqDevice == null)
					{
						switch (Machine.language)
						{
						case Language.English:
							UI_Out.M_instance.OutputMsg("The camera is not connected", Color.Red);
							break;
						case Language.Chinese:
							UI_Out.M_instance.OutputMsg("未连接相机", Color.Red);
							break;
						}
						return false;
					}
					if (!m_AcqDevice.m_bConnected)
					{
						switch (Machine.language)
						{
						case Language.English:
							UI_Out.M_instance.OutputMsg("The camera is not connected", Color.Red);
							break;
						case Language.Chinese:
							UI_Out.M_instance.OutputMsg("未连接相机", Color.Red);
							break;
						}
						return false;
					}
					// Resetting before the capture keeps a signal left from an earlier frame from
					// satisfying the waits below.
					m_AcqDevice.eventWait.Reset();
					// AutoCamer switches the device into trigger mode (where _TrigerMode reads 1)
					// and manual runs switch it out; the call is skipped when the mode already
					// matches.
					if (AutoCamer)
					{
						if (m_AcqDevice._TrigerMode != 1)
						{
							m_AcqDevice.SetTriggerMode(TRIGGER_MODE.ON);
						}
					}
					else if (m_AcqDevice._TrigerMode == 1)
					{
						m_AcqDevice.SetTriggerMode(TRIGGER_MODE.OFF);
					}
					Stopwatch stopwatch = new Stopwatch();
					int retries = 0;
					// Only a timed-out retry in AutoCamer mode repeats this loop; every other path
					// breaks or returns on the first pass.
					while (true)
					{
						stopwatch.Restart();
						if (Usumodeldata)
						{
							if (!m_AcqDevice.CaptureImage(AutoCamer, (float)ExposureTime, (float)GainTime))
							{
								switch (Machine.language)
								{
								case Language.English:
									UI_Out.M_instance.OutputMsg("Camer Error", Color.Red);
									break;
								case Language.Chinese:
									UI_Out.M_instance.OutputMsg("触发失败", Color.Red);
									break;
								}
								return false;
							}
						}
						else if (!m_AcqDevice.CaptureImage(AutoCamer))
						{
							switch (Machine.language)
							{
							case Language.English:
								UI_Out.M_instance.OutputMsg("Camer Error", Color.Red);
								break;
							case Language.Chinese:
								UI_Out.M_instance.OutputMsg("触发失败", Color.Red);
								break;
							}
							return false;
						}
						// Buffered path: frames the device collected in Listimg are taken under
						// the shared evlock instead of waiting for one trigger result.
						if (!AutoCamer)
						{
							lock (evlock)
							{
								// MaxQueueSize 0 means no images are pending in the save batch,
								// and only then is Flystatic raised with true for this project.
								if (MaxQueueSize == 0)
								{
									Project.Flystatic?.Invoke(base.ModuleParam.ProjectID, true);
								}
								if (m_AcqDevice.Listimg.Count > 0)
								{
									try
									{
										// Only as many frames as were copied are removed from the
										// front of Listimg, so frames appended meanwhile stay for
										// the next run.
										templist = new List<HImage>(m_AcqDevice.Listimg.DeepCopy());
										m_AcqDevice.Listimg.RemoveRange(0, templist.Count);
									}
									catch (Exception e)
									{
										Log.SaveError(e);
									}
									try
									{
										// Frames are queued only when both SaveImage and Saveimg
										// are set; null entries are skipped.
										if (SaveImage && Saveimg)
										{
											for (int i = 0; i < templist.Count; i++)
											{
												if (templist[i] == null)
												{
													continue;
												}
												try
												{
													HImage imageToSave = templist[i].Clone();
													if (rotaimg != IMG_Rotate.不旋转)
													{
														switch (rotaimg)
														{
														case IMG_Rotate.不旋转:
															imageToSave = imageToSave.Clone();
															break;
														// HALCON rotates counterclockwise for positive
														// angles, so the clockwise option uses -90.
														case IMG_Rotate.顺时针90度:
															imageToSave = imageToSave.RotateImage(-90.0, "nearest_neighbor");
															break;
														case IMG_Rotate.逆时针90度:
															imageToSave = imageToSave.RotateImage(90.0, "nearest_neighbor");
															break;
														case IMG_Rotate.旋转180度:
															imageToSave = imageToSave.RotateImage(180.0, "nearest_neighbor");
															break;
														default:
															imageToSave = imageToSave.Clone();
															break;
														}
													}
													indexSize++;
													EnqueueImageForSavingAsync(imageToSave, imageSavePath);
												}
												catch (Exception e)
												{
													Log.SaveError(e);
												}
											}
										}
									}
									catch (Exception exception)
									{
										Log.SaveError(exception);
										UI_Out.M_instance.Output("1取图异常！", Color.Red);
										return false;
									}
									// The newest frame becomes the run's image; earlier frames are
									// only saved.
									image = templist[templist.Count - 1];
									templist.Clear();
								}
								else
								{
									try
									{
										// With an empty buffer, the call waits up to 3000 ms for the
										// device to signal eventWait, then gives up.
										if (!m_AcqDevice.eventWait.WaitOne(3000))
										{
											Solution._logger.LogInformation("采集时间超过3000ms");
											return false;
										}
										// Frames that arrived during the wait are drained as above
										// unless tiling is on, in which case they stay in Listimg
										// for the tiling step.
										if (m_AcqDevice.Listimg.Count > 0)
										{
											if (!bTileImage)
											{
												try
												{
													templist = new List<HImage>(m_AcqDevice.Listimg.DeepCopy());
													m_AcqDevice.Listimg.RemoveRange(0, templist.Count);
												}
												catch (Exception e)
												{
													Log.SaveError(e);
												}
												if (SaveImage && Saveimg)
												{
													for (int j = 0; j < templist.Count; j++)
													{
														if (templist[j] == null)
														{
															continue;
														}
														try
														{
															HImage imageToSave = templist[j].Clone();
															if (rotaimg != IMG_Rotate.不旋转)
															{
																switch (rotaimg)
																{
																case IMG_Rotate.不旋转:
																	imageToSave = imageToSave.Clone();
																	break;
																case IMG_Rotate.顺时针90度:
																	imageToSave = imageToSave.RotateImage(-90.0, "nearest_neighbor");
																	break;
																case IMG_Rotate.逆时针90度:
																	imageToSave = imageToSave.RotateImage(90.0, "nearest_neighbor");
																	break;
																case IMG_Rotate.旋转180度:
																	imageToSave = imageToSave.RotateImage(180.0, "nearest_neighbor");
																	break;
																default:
																	imageToSave = imageToSave.Clone();
																	break;
																}
															}
															indexSize++;
															EnqueueImageForSavingAsync(imageToSave, imageSavePath);
														}
														catch (Exception e)
														{
															Log.SaveError(e);
														}
													}
												}
												image = templist[templist.Count - 1];
												templist.Clear();
												Log.SaveOperaLog("+", "+");
											}
										}
										else
										{
											// With no buffered frames, the device's latest single
											// image is cloned.
											image = m_AcqDevice.m_Image?.Clone();
											if (SaveImage && Saveimg && image != null)
											{
												HImage imageToSave = image.Clone();
												if (rotaimg != IMG_Rotate.不旋转)
												{
													switch (rotaimg)
													{
													case IMG_Rotate.不旋转:
														imageToSave = imageToSave.Clone();
														break;
													case IMG_Rotate.顺时针90度:
														imageToSave = imageToSave.RotateImage(-90.0, "nearest_neighbor");
														break;
													case IMG_Rotate.逆时针90度:
														imageToSave = imageToSave.RotateImage(90.0, "nearest_neighbor");
														break;
													case IMG_Rotate.旋转180度:
														imageToSave = imageToSave.RotateImage(180.0, "nearest_neighbor");
														break;
													default:
														imageToSave = imageToSave.Clone();
														break;
													}
												}
												indexSize++;
												EnqueueImageForSavingAsync(imageToSave, imageSavePath);
											}
										}
									}
									catch (Exception exception)
									{
										Log.SaveError(exception);
										UI_Out.M_instance.Output("2取图异常！", Color.Red);
										return false;
									}
								}
							}
							// Outside trigger mode, tiling waits until Listimg holds numImage
							// frames, concatenates every frame it holds in order and tiles them
							// into numTileImage columns, filled row by row. For example, numImage
							// 4 and numTileImage 2 give a 2x2 grid.
							if (bTileImage && m_AcqDevice._TrigerMode != 1)
							{
								while (m_AcqDevice.Listimg.Count < numImage)
								{
								}
								Log.SaveOperaLog("图片数量：" + m_AcqDevice.Listimg.Count, "计时");
								for (int i = 0; i < m_AcqDevice.Listimg.Count; i++)
								{
									if (i == 0)
									{
										image = m_AcqDevice.Listimg[0].Clone();
									}
									else
									{
										image = image.ConcatObj(m_AcqDevice.Listimg[i]);
									}
								}
								image = image.TileImages(numTileImage, "horizontal");
								m_AcqDevice.Listimg.Clear();
							}
							break;
						}
						// Triggered path: the stopwatch covers both the capture call and this wait
						// of up to 3000 ms.
						Solution._logger.LogInformation("工具采集等待");
						m_AcqDevice.eventWait.WaitOne(3000);
						stopwatch.Stop();
						// With timeout 250 and reCaptureNum 1, one repeat is allowed; a second
						// slow capture finds retries at 1, not below 1, and the run fails. Without
						// bReCapture, a slow capture is accepted unless it reaches 2900 ms.
						if (stopwatch.ElapsedMilliseconds >= timeout && bReCapture)
						{
							Solution._logger.LogInformation($"采集时间为{stopwatch.ElapsedMilliseconds}ms,超时,当前次数:{retries + 1}");
							if (retries >= reCaptureNum)
							{
								Solution._logger.LogInformation("采集时间超时,且连续超时次数已达到设定值");
								return false;
							}
							retries++;
							continue;
						}
						// A wait that expires without a signal runs past 2900 ms and so fails
						// here.
						if (stopwatch.ElapsedMilliseconds >= 2900)
						{
							Solution._logger.LogInformation("采集时间超过2900ms");
							return false;
						}
						Log.SaveOperaLog("流程 [" + jobName + "] 结束拍照", "计时");
						image = m_AcqDevice.m_Image?.Clone();
						Solution._logger.LogInformation("工具采集完成");
						// Extra buffered frames are queued only while no batch write has started;
						// the buffer is emptied whether or not they were saved.
						if (m_AcqDevice.Listimg.Count > 0)
						{
							if (SaveImage && !SaveStatice)
							{
								for (int i = 0; i < m_AcqDevice.Listimg.Count; i++)
								{
									if (m_AcqDevice.Listimg[i] != null)
									{
										HImage imageToSave = m_AcqDevice.Listimg[i].Clone();
										if (rotaimg != IMG_Rotate.不旋转)
										{
											switch (rotaimg)
											{
											case IMG_Rotate.不旋转:
												imageToSave = imageToSave.Clone();
												break;
											case IMG_Rotate.顺时针90度:
												imageToSave = imageToSave.RotateImage(-90.0, "nearest_neighbor");
												break;
											case IMG_Rotate.逆时针90度:
												imageToSave = imageToSave.RotateImage(90.0, "nearest_neighbor");
												break;
											case IMG_Rotate.旋转180度:
												imageToSave = imageToSave.RotateImage(180.0, "nearest_neighbor");
												break;
											default:
												imageToSave = imageToSave.Clone();
												break;
											}
										}
										indexSize++;
										EnqueueImageForSavingAsync(imageToSave, imageSavePath);
									}
								}
							}
							m_AcqDevice.Listimg.Clear();
						}
						break;
					}
					// The device's grey image, when present, is published as a separate output.
					if (m_AcqDevice.m_Imagegray != null && m_AcqDevice.m_Imagegray.IsInitialized())
					{
						AddOutPutParam("灰度图像", DataType.Hobject.ToString(), m_AcqDevice.m_Imagegray);
					}
					try
					{
						if (image != null && image.IsInitialized())
						{
							Solution._logger.LogInformation("图像克隆完成");
							HImage = HImageEX.Instance(image.Clone());
							HTuple imageType = image.GetImageType();
							// Format is Mono8 only for HALCON byte images; every other pixel type
							// is marked Unknown.
							HImage.Format = (((string)imageType == "byte") ? Format.Mono8 : Format.Unknown);
							if (Distrocalibcheck)
							{
								HImage.Distorcalibmodel = Distorcalibmodel;
								foreach (ToolBase tool in GetJoeName().L_toolList)
								{
									if (tool.ModuleParam.ModuleName == Distorcalibmodel && tool.ModuleParam.IsUse)
									{
										tool.ExeModule();
									}
								}
							}
						}
						else
						{
							// image is not a valid image here, so HImage becomes null and the size
							// outputs below, which test image, are skipped.
							HImage = null;
						}
					}
					catch (Exception e)
					{
						Log.SaveError(e);
						switch (Machine.language)
						{
						case Language.English:
							UI_Out.M_instance.OutputMsg("CopyImage Fail", Color.Red);
							break;
						case Language.Chinese:
							UI_Out.M_instance.OutputMsg("读取照片失败", Color.Red);
							break;
						}
						return false;
					}
					break;
				}
				// Single-file mode reads imagePath into the image object created at the start of
				// the run, under lockread so that two reads by this instance do not overlap.
				case ImageSourceMode.图片模式:
					if (imagePath == string.Empty)
					{
						if (UI_CamerBase.Instance.Visible)
						{
							UI_CamerBase.Instance.hWindow_Final1.ClearWindow();
						}
						return false;
					}
					try
					{
						lock (lockread)
						{
							image.ReadImage(imagePath);
							try
							{
								if (image != null && image.IsInitialized())
								{
									HImage = HImageEX.Instance(image.Clone());
									if (Distrocalibcheck)
									{
										HImage.Distorcalibmodel = Distorcalibmodel;
										foreach (ToolBase tool in GetJoeName().L_toolList)
										{
											if (tool.ModuleParam.ModuleName == Distorcalibmodel && tool.ModuleParam.IsUse)
											{
												tool.ExeModule();
											}
										}
									}
									HTuple imageType = image.GetImageType();
									HImage.Format = (((string)imageType == "byte") ? Format.Mono8 : Format.Unknown);
								}
								else
								{
									HImage = null;
								}
							}
							catch (Exception e)
							{
								Log.SaveError(e);
								switch (Machine.language)
								{
								case Language.English:
									UI_Out.M_instance.OutputMsg("CopyImage Fail", Color.Red);
									break;
								case Language.Chinese:
									UI_Out.M_instance.OutputMsg("读取照片失败", Color.Red);
									break;
								}
							}
						}
					}
					catch (Exception e)
					{
						Log.SaveError(e);
						switch (Machine.language)
						{
						case Language.English:
							UI_Out.M_instance.OutputMsg("ReadImage Fail", Color.Red);
							break;
						case Language.Chinese:
							UI_Out.M_instance.OutputMsg("读取照片失败", Color.Red);
							break;
						}
						return false;
					}
					break;
				// Each pass re-lists the folder, advances currentImageIndex and reads that file.
				// With tiling off it runs once; with tiling on it repeats until numImage
				// consecutive files have been read.
				case ImageSourceMode.文件夹模式:
				{
					HImage imagesToTile = new HImage();
					int readCount = 0;
					while (true)
					{
						if (imageDirectoryPath == string.Empty)
						{
							if (UI_CamerBase.Instance == null)
							{
								switch (Machine.language)
								{
								case Language.English:
									UI_Out.M_instance.OutputMsg("No instance, the parameters need to be reconfigured", Color.Red);
									break;
								case Language.Chinese:
									UI_Out.M_instance.OutputMsg("未实例，需要重新配置参数", Color.Red);
									break;
								}
								return false;
							}
							if (UI_CamerBase.Instance.Visible)
							{
								UI_CamerBase.Instance.hWindow_Final1.ClearWindow();
							}
							return false;
						}
						lock (lockread)
						{
							string[] files;
							try
							{
								files = Directory.GetFiles(imageDirectoryPath);
							}
							catch
							{
								switch (Machine.language)
								{
								case Language.English:
									UI_Out.M_instance.OutputMsg("The Path Error（Error：10106）", Color.Red);
									break;
								case Language.Chinese:
									UI_Out.M_instance.OutputMsg("路径不合法（错误代码：10106）", Color.Red);
									break;
								}
								return false;
							}
							L_imageFiles.Clear();
							for (int i = 0; i < files.Length; i++)
							{
								FileInfo fileInfo = new FileInfo(files[i]);
								// The extension match is exact: only the all-lowercase or
								// all-uppercase forms of jpg, bmp, png, tif and tiff are accepted,
								// so .Jpg is skipped.
								if (fileInfo.Extension == ".jpg" || fileInfo.Extension == ".bmp" || fileInfo.Extension == ".png" || fileInfo.Extension == ".tif" || fileInfo.Extension == ".tiff" || fileInfo.Extension == ".JPG" || fileInfo.Extension == ".BMP" || fileInfo.Extension == ".PNG" || fileInfo.Extension == ".TIF" || fileInfo.Extension == ".TIFF")
								{
									L_imageFiles.Add(files[i]);
								}
							}
							// The index moves before the read, so a run starting at 0 reads the
							// second file. With 3 files, index 2 becomes 3 and is reset to 0; with
							// no files it is reset to 0 and the run fails below.
							currentImageIndex++;
							if (currentImageIndex > L_imageFiles.Count - 1)
							{
								currentImageIndex = 0;
							}
							if (L_imageFiles.Count == 0)
							{
								switch (Machine.language)
								{
								case Language.English:
									UI_Out.M_instance.OutputMsg("There is no valid image file in the image path", Color.Red);
									break;
								case Language.Chinese:
									UI_Out.M_instance.OutputMsg("图像路径下无有效图像文件", Color.Red);
									break;
								}
								return false;
							}
							try
							{
								image.ReadImage(L_imageFiles[currentImageIndex]);
								if (image != null && image.IsInitialized())
								{
									HImage = HImageEX.Instance(image.Clone());
									if (Distrocalibcheck)
									{
										HImage.Distorcalibmodel = Distorcalibmodel;
										foreach (ToolBase tool in GetJoeName().L_toolList)
										{
											if (tool.ModuleParam.ModuleName == Distorcalibmodel && tool.ModuleParam.IsUse)
											{
												tool.ExeModule();
											}
										}
									}
									HTuple imageType = image.GetImageType();
									HImage.Format = (((string)imageType == "byte") ? Format.Mono8 : Format.Unknown);
								}
								else
								{
									HImage = null;
								}
							}
							catch
							{
								switch (Machine.language)
								{
								case Language.English:
									UI_Out.M_instance.OutputMsg("ReadImage Fail", Color.Red);
									break;
								case Language.Chinese:
									UI_Out.M_instance.OutputMsg("读取照片失败", Color.Red);
									break;
								}
								return false;
							}
							currentImageName = Path.GetFileName(L_imageFiles[currentImageIndex]);
						}
						readCount++;
						// Each HImage read is cloned or concatenated into imagesToTile. After
						// numImage reads they are tiled; for example, numImage 6 and numTileImage
						// 3 give two rows of three.
						if (bTileImage)
						{
							if (readCount == 1)
							{
								imagesToTile = HImage.Clone();
							}
							else
							{
								imagesToTile = imagesToTile.ConcatObj(HImage);
							}
							if (readCount < numImage)
							{
								continue;
							}
							HImage = HImageEX.Instance(imagesToTile.TileImages(numTileImage, "horizontal"));
						}
						break;
					}
					break;
				}
				}
				// Results are registered per module name in the job's ResultsDic. The same
				// ResultsList object is cleared and refilled each run, so the dictionary entry
				// sees the latest result.
				unitCell = GetJoeName();
				if (ResultsList == null)
				{
					ResultsList = new List<CommonResult>();
				}
				if (ResultsList.Count > 0)
				{
					ResultsList.Clear();
				}
				if (unitCell.ResultsDic == null)
				{
					unitCell.ResultsDic = new Dictionary<string, List<CommonResult>>();
				}
				if (!unitCell.ResultsDic.ContainsKey(base.ModuleParam.ModuleName))
				{
					unitCell.ResultsDic.Add(base.ModuleParam.ModuleName, ResultsList);
				}
				// This rotation changes only the published HImage; the size and centre outputs
				// below still come from image.
				if (checkImgphi)
				{
					HImage = HImageEX.Instance(HImage.RotateImage(ImgPhi, "bilinear"));
				}
				// The image is drawn in the tool window only when that window is open and this
				// module's job is the one selected in the job tree. Otherwise it goes to the job's
				// image window, when Solution.starfrom is set and neither Showimimage nor
				// Operatoolrun is.
				if (UI_CamerBase.Instance.Visible)
				{
					if (unitCell.jobName == Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text).jobName)
					{
						UI_CamerBase.Instance.hWindow_Final1.HobjectToHimage(HImage);
					}
				}
				else if (Solution.starfrom && !Showimimage && !Operatoolrun)
				{
					GetImageWindowControl().hwc_imageWindow.HobjectToHimage(HImage);
				}
				// commonResult is one object reused across runs; its fields are overwritten and it
				// is appended again.
				if (image != null && image.IsInitialized())
				{
					image.GetImageSize(out var Width, out var Height);
					if (commonResult == null)
					{
						commonResult = new CommonResult();
					}
					commonResult.ProjectId = base.ModuleParam.ProjectID;
					commonResult.Tooltype = base.ModuleParam.tooltype;
					commonResult.Image_piX = Width / 2;
					commonResult.Image_piY = Height / 2;
					ResultsList.Add(commonResult);
					unitCell.ResultsDic[base.ModuleParam.ModuleName] = ResultsList;
					AddOutPutParam("图像", DataType.Hobject.ToString(), HImage);
					Solution._logger.LogInformation("图像添加完成");
					AddOutPutParam("图像宽度", DataType.Int.ToString(), Width);
					AddOutPutParam("图像高度", DataType.Int.ToString(), Height);
					// Width / 2 is integer division, so a width of 1025 gives 512. The centre row
					// is taken from the height, and the centre column from the width.
					AddOutPutParam("图像中心行坐标", DataType.Double.ToString(), Height / 2);
					AddOutPutParam("图像中心列坐标", DataType.Double.ToString(), Width / 2);
					// The folder file list is published in every mode; outside folder mode it
					// holds whatever the last folder run or deserialization left.
					AddOutPutParam("图像路径", DataType.String.ToString(), L_imageFiles);
				}
				AddOutPutParam("模块运行状态", DataType.Bool.ToString(), true);
				return true;
			}
			catch (Exception ex)
			{
				// An unexpected exception becomes a false run-state output instead of propagating.
				Log.SaveError(ex);
				AddOutPutParam("模块运行状态", DataType.Bool.ToString(), false);
				return false;
			}
		}
	}
}
