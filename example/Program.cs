// The start: does the host platform's part for one acquisition tool.
// Example.exe TOOLFILE FRAMESDIR      opens the tool's settings form and saves the tool when it closes
// Example.exe TOOLFILE FRAMESDIR N    runs one batch of N acquisitions as the host does
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using HalconDotNet;
using Kintai.VisionCore;
using VisionApplication;
using ZenviNo;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        ManualResetEvent saved = new ManualResetEvent(false);
        Project.SaveImg = (id, ok) => { Console.WriteLine($"SaveImg({id}, {ok})"); saved.Set(); };
        Project.Flystatic = (id, ok) => Console.WriteLine($"Flystatic({id}, {ok})");
        CamerProject.Instance.AcqDeviceList.Add(new CamerBase("Cam1", args[1]));
        Cthread job = new Cthread("流程1");
        UI_Tool.M_instance.jobView.SelectedNode = UI_Tool.M_instance.jobView.Nodes.Add("流程1");

        CamerBasedll tool;
        if (File.Exists(args[0]))
        {
            using (FileStream fs = File.OpenRead(args[0]))
                tool = (CamerBasedll)new BinaryFormatter().Deserialize(fs);
        }
        else
        {
            tool = new CamerBasedll();
            tool.ModuleParam = new ModuleParam { ProjectID = 1, ModuleName = "采集图像", IsUse = true };
        }
        tool.jobName = job.jobName;
        job.L_toolList.Add(tool);

        if (args.Length < 3)
        {
            UI_CamerBase.Instance.SetTool(tool);
            Application.Run(UI_CamerBase.Instance);
            using (FileStream fs = File.Create(args[0]))
                new BinaryFormatter().Serialize(fs, tool);
            return;
        }
        // The host runs its jobs away from a UI thread, so the batch save reports from the thread pool.
        WindowsFormsSynchronizationContext.AutoInstall = false;
        SynchronizationContext.SetSynchronizationContext(null);
        int n = int.Parse(args[2]);
        tool.ClearimageCache();
        tool.Saveimg = true;
        tool.MaxQueue = n;
        for (int i = 0; i < n; i++)
        {
            Console.WriteLine($"运行 {i + 1}: {tool.ExeModule()}");
            foreach (KeyValuePair<string, object> output in tool.Outputs)
                Console.WriteLine($"  {output.Key} = {Show(output.Value)}");
        }
        saved.WaitOne(5000);
        tool.ClearQueue();
    }

    static string Show(object value)
    {
        if (value is HImage image)
        {
            image.GetImageSize(out int width, out int height);
            return $"{width} x {height}";
        }
        return value is List<string> files ? string.Join(", ", files.Select(Path.GetFileName)) : value.ToString();
    }
}
