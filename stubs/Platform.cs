// Stand-in for the host platform (Kintai.VisionCore, Kintai.VisionandPlc.Extension, VisionApplication):
// the tool base class, jobs, results, settings, the output window, the job tree and the callbacks the
// host wires up. Messages and logs go to the console.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HalconDotNet;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using QT.VisionWindow;

namespace Kintai.VisionCore
{
    public enum ImageSourceMode
    {
        相机模式,
        图片模式,
        文件夹模式
    }

    public enum IMG_Rotate
    {
        不旋转 = 0,
        顺时针90度,
        逆时针90度,
        旋转180度
    }

    public enum TRIGGER_MODE
    {
        ON,
        OFF
    }

    public enum DataType
    {
        Hobject,
        Int,
        Double,
        String,
        Bool
    }

    [Serializable]
    public class ModuleParam
    {
        public int ProjectID;
        public string ModuleName;
        public string tooltype;
        public bool IsUse;
    }

    [Serializable]
    public class CommonResult
    {
        public int ProjectId;
        public string Tooltype;
        public double Image_piX;
        public double Image_piY;
    }

    public class ImageWindowControl
    {
        public HWindow_Final hwc_imageWindow = new HWindow_Final();
    }

    [Serializable]
    public abstract class ToolBase
    {
        public static ImageWindowControl MainImageWindow = new ImageWindowControl();

        public ModuleParam ModuleParam = new ModuleParam();
        public ImageSourceMode imageSourceMode;
        public bool AutoCamer;
        public double ImgPhi;
        public int MaxQueue;
        public bool Saveimg;
        public string jobName;
        public bool Showimimage;
        public bool Operatoolrun;

        [field: NonSerialized]
        public HImageEX HImage { get; set; }

        [NonSerialized]
        public CamerBase m_AcqDevice;

        /// <summary>What the last run published, by name, for the host to read.</summary>
        [NonSerialized]
        public Dictionary<string, object> Outputs;

        public void AddOutPutParam(string name, string type, object value)
        {
            (Outputs ?? (Outputs = new Dictionary<string, object>()))[name] = value;
        }

        public void DelectOutput()
        {
            Outputs = new Dictionary<string, object>();
        }

        public Cthread GetJoeName()
        {
            return Cthread.L_jobList.FirstOrDefault(job => job.L_toolList.Contains(this));
        }

        public ImageWindowControl GetImageWindowControl()
        {
            return MainImageWindow;
        }

        public virtual bool ExeModule() => true;

        public virtual bool ClearQueue() => true;

        public virtual bool ClearimageCache() => true;

        public virtual bool Clearmemory() => true;
    }

    public class Cthread
    {
        public static List<Cthread> L_jobList = new List<Cthread>();

        public string jobName;
        public List<ToolBase> L_toolList = new List<ToolBase>();
        public Dictionary<string, List<CommonResult>> ResultsDic;

        public Cthread(string jobName)
        {
            this.jobName = jobName;
            L_jobList.Add(this);
        }

        public static Cthread FindJobByName(string jobName)
        {
            return L_jobList.FirstOrDefault(job => job.jobName == jobName);
        }
    }

    public static class Configuration
    {
        public static string Systempath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
    }

    public class MoudelJson
    {
        private readonly JObject json;

        public MoudelJson(string fileName)
        {
            json = JObject.Parse(File.ReadAllText(Path.Combine(Configuration.Systempath, fileName)));
        }

        public string GetText(string section, string key)
        {
            return (string)json[section]?[key];
        }
    }

    public class CamerProject
    {
        public static CamerProject Instance = new CamerProject();

        public List<CamerBase> AcqDeviceList = new List<CamerBase>();
    }
}

namespace Kintai.VisionandPlc.Extension
{
    public static class ListExtension
    {
        public static List<HImage> DeepCopy(this List<HImage> list)
        {
            lock (list)
                return list.Select(image => image?.Clone()).ToList();
        }
    }
}

namespace VisionApplication
{
    public enum Language
    {
        Chinese,
        English
    }

    public static class Machine
    {
        public static Language language = Language.Chinese;
    }

    public class UI_Out
    {
        public static UI_Out M_instance = new UI_Out();

        public void Output(string message, Color color)
        {
            Console.WriteLine("[输出] " + message);
        }

        public void OutputMsg(string message, Color color)
        {
            Console.WriteLine("[消息] " + message);
        }
    }

    public class UI_Tool
    {
        public static UI_Tool M_instance = new UI_Tool();

        public TreeView jobView = new TreeView();
    }

    public static class Project
    {
        public static Action<int, bool> SaveImg;

        public static Action<int, bool> Flystatic;
    }

    public static class Solution
    {
        public static ILogger _logger = new ConsoleLogger();

        public static bool starfrom;

        private class ConsoleLogger : ILogger
        {
            public IDisposable BeginScope<TState>(TState state) => null;

            public bool IsEnabled(LogLevel logLevel) => true;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                Console.WriteLine("[" + logLevel + "] " + formatter(state, exception));
            }
        }
    }
}
