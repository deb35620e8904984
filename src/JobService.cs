/*
 * Runs multi-step jobs as small state machines, which a Windows Forms timer drives on the UI
 * thread. Each public task method builds a JobClass whose queue holds the names of its steps in
 * order, sets State to "Start" and adds it to Jobs. On each tick ProcessActions moves every job on
 * by at most one step. Action steps dequeue the next state name and then do their work. Wait steps
 * stay put until a condition holds: a file chosen, a filter flag cleared, a device listed or
 * RepliesPending back at zero. The device replies arrive on another thread and only update the
 * parameter and the counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Watlow.EZZone.Watbus;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using ModbusEditor.Services;


namespace ModbusEditor
{
    /// <summary>
    /// One queued job: the step it is in, the steps still to run, and the files, device, tab and
    /// parameter set that those steps read and fill in.
    /// </summary>
    public class JobClass
    {
        /// <summary>
        /// Holds a step name from ActionSequence, or "Start", "Idle" or "End"; ProcessActions
        /// switches on this text, so a misspelt name reaches its default case.
        /// </summary>
        public string State;
        /// <summary>
        /// Dequeue throws on an empty queue, so every sequence built below ends in a state that
        /// does not dequeue ("End" or "ExitProgram").
        /// </summary>
        public Queue<string> ActionSequence;
        public string LoadFromFileName;
        public string FullLoadFileName;
        public string UploadFromUnitName;
        public string DownloadToUnitName;
        public string SaveToFileName;
        public string FullSaveFileName;
        public bool FileSelectComplete;
        public ParameterTabControlClass MyTab;
        public DeviceClass MyDevice;
        public ParameterSetClass ParameterSet;
        public ListBox Console;
        /// <summary>
        /// Counts requests sent to the device that have not yet answered. It is raised on the UI
        /// thread and lowered by the reply callbacks on the worker thread, hence the Interlocked
        /// calls.
        /// </summary>
        public int RepliesPending;

        public JobClass()
        {
            ActionSequence = new Queue<string>();
            // "Idle" is a resting state: ProcessActions leaves a job in it untouched until
            // something sets State to "Start".
            State = "Idle";
        }

        public void DoSelectSaveFile()
        {
            // Cleared first so that the WaitingForFileSelect step, which comes next in the queue,
            // cannot move on before this call succeeds.
            FileSelectComplete = false;
            SaveFileDialog FileDialog = new SaveFileDialog();
            FileDialog.DefaultExt = "*.csv";
            FileDialog.Filter = "Save as csv|*.csv";
            FileDialog.CheckPathExists = true;
            FileDialog.Title = "Enter a file name for parameters.";
            // The dialog opens in the ConfigFiles folder under the current working directory, not
            // under the folder of the program.
            FileDialog.InitialDirectory = Directory.GetCurrentDirectory()+"\\ConfigFiles";
            FileDialog.AddExtension = true;

            // On cancel the remaining steps are dropped and the job goes to "End" at once: its state
            // is already WaitingForFileSelect, which would wait for FileSelectComplete for ever.
            if (FileDialog.ShowDialog() != DialogResult.OK)
            {
                Console.Items.Add("Cancelled");
                while (ActionSequence.Count > 0) ActionSequence.Dequeue();
                State = "End";
                FileDialog.Dispose();
                return;
            }
            // FileName is the full path that the user chose; SaveToFile uses the full path, and
            // only the short name is shown in the console.
            SaveToFileName = Path.GetFileName(FileDialog.FileName);
            FullSaveFileName = FileDialog.FileName;
            FileDialog.Dispose();
            Console.Items.Add("      File: " + SaveToFileName);
            FileSelectComplete = true;
        }
        public void DoFilterAndSort()
        {
            // Only raises the tab's flag; the WaitForFilterCompletion step waits until the flag
            // reads false again.
            MyTab.FilterRequested = true;
            Console.Items.Add("      Applying Filters");
        }
        /// <summary>
        /// The download and verify replies arrive on the transaction manager's worker thread: they
        /// only mark the parameter and count down; the Wait states list the results.
        /// </summary>
        public void DownloadResponse(Transaction T)
        {
            // Any transaction state other than "Success" is recorded as "Failed", and only "Yes"
            // lets the parameter into the read-back step.
            T.Param.Written = T.State == "Success" ? "Yes" : "Failed";
            Interlocked.Decrement(ref RepliesPending);
        }
        public void VerifyResponse(Transaction T)
        {
            // A ReadSingle transaction carries one point, so only the first entry is read.
            CmiPoint P = T.PointsList[0];
            string Read;
            // Compared as text with the value read from the file (floats with two decimals).
            switch (P.DataType)
            {
                case 8: Read = P.FloatValue.ToString("F2"); break;
                case 9: Read = P.StringValue; break;
                case 1: case 7: Read = P.ByteValue.ToString(); break;
                case 3: case 15: Read = P.UInt16Value.ToString(); break;
                case 4: Read = P.Int16Value.ToString(); break;
                case 5: Read = P.UInt32Value.ToString(); break;
                default: Read = P.Int32Value.ToString(); break;
            }
            // The comparison is plain text: a float read back as 12.5 becomes "12.50", so it is
            // marked "Failed" if the file held "12.5".
            T.Param.Verified = Read == T.Param.Value.String ? "Yes" : "Failed";
            Interlocked.Decrement(ref RepliesPending);
        }
    }
    /// <summary>
    /// Primary Methods:
    ///    LoadFileToTab(String FileName)
    ///    UploadDeviceToTab(String DeviceName)
    ///    UploadAndSave(String DeviceName, String FileName)
    ///    LoadFileAndDownloadToDevice(String DeviceName, string FileName)
    ///    Save(DeviceName, FileName, ParamSet)
    /// </summary>
    public class JobServiceClass
    {
        public List<JobClass> Jobs;
        /// <summary>
        /// A Forms timer raises Tick on the UI thread, so the steps can touch the console, tabs and
        /// dialogs directly.
        /// </summary>
        private System.Windows.Forms.Timer ActionTimer;
        public ParameterTabsClass ParameterTabs;
        public ListBox Console;
        public DiscoveryServiceClass DiscoveryService;

        public JobServiceClass()
        {
            Jobs = new List<JobClass>();

            ActionTimer = new System.Windows.Forms.Timer();
            // Every 200 ms each job can take one step, so a job of ten steps needs at least about
            // two seconds even with no waiting.
            ActionTimer.Interval = 200;
            ActionTimer.Tick += new EventHandler(ProcessActions);
            ActionTimer.Enabled = true;
        }
        public void Stop()
        {
            // The jobs stay in the list and no step runs until the timer is enabled again.
            ActionTimer.Enabled = false;
        }
        public void ProcessActions(Object sender, EventArgs e)
        {
            // Jobs.Count is read on each pass because "End" and the default case remove jobs
            // during the loop.
            for (int i = 0; i < Jobs.Count; i++)
            {
                JobClass ThisJob = Jobs[i];
                // Jobs are created without a console, so it is handed to each one here before any
                // step that writes to it.
                ThisJob.Console = Console;
                switch (ThisJob.State)
                {
                    case "Idle":
                        break;
                    case "Start":
                        // A job set to "Start" with an empty queue throws here.
                        ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        break;
                    case "WaitingForFileSelect":
                        // Polled every tick; DoSelectSaveFile sets the flag, or on cancel sends
                        // the job to "End" instead.
                        if (ThisJob.FileSelectComplete)
                        {
                            ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        }
                        break;
                    case "CreateParameterSet":
                        ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        // The next state is taken before the set is created, but nothing reads it
                        // until a later tick.
                        ThisJob.ParameterSet = new ParameterSetClass();
                        Console.Items.Add("      Parameter Set Created");
                        break;
                    case "LoadParameterSetFromFile":
                        ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        // Cleared so that loading again into the same set does not add to the
                        // parameters from earlier.
                        ThisJob.ParameterSet.Parameters.Clear();
                        ThisJob.ParameterSet.LoadFromFile(ThisJob.FullLoadFileName, false);
                        break;
                    case "LoadParameterSetFromTemplate":
                        // Passes straight on to the next step; no template is loaded here.
                        ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        break;
                    case "CreateTab":
                        ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        DoCreateTab(ThisJob);
                        Console.Items.Add("      Tab Created");
                        break;
                    case "PutParameterSetOnTab":
                        ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        ThisJob.MyTab.MyParameterSet = ThisJob.ParameterSet;
                        Console.Items.Add("      Parameters added to tab");
                        break;
                    case "RefreshTab":
                        ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        DoRefreshTab(ThisJob);
                        break;
                    case "DiscoverClasses":
                        ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        break;
                    case "SelectSaveFile":
                        // The state moves to WaitingForFileSelect before the dialog opens, so that
                        // on cancel DoSelectSaveFile can override it with "End".
                        ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        ThisJob.DoSelectSaveFile();
                        break;
                    case "SaveToFile":
                        // Saves before moving on, so if saving throws, the job stays in SaveToFile
                        // and tries again on the next tick.
                        ThisJob.ParameterSet.SaveToFile(ThisJob.FullSaveFileName);
                        ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        break;
                    case "FilterAndSort":
                        ThisJob.DoFilterAndSort();
                        ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        break;
                    case "WaitForFilterCompletion":
                        // Waits with no time limit for the flag to read false.
                        if (ThisJob.MyTab.FilterRequested == false)
                        {
                            Console.Items.Add("      List Filtered");
                            ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        }
                        break;
                    case "PromptWaitingForDevice":
                        Console.Items.Add("      Waiting for Device");
                        ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        break;
                    case "FindSpecifiedDevice":
                        // Waits until a device whose model number is DownloadToUnitName is listed.
                        ThisJob.MyDevice = DiscoveryService.DevicesRef.Find(d => d.DeviceInfo.ModelNumber == ThisJob.DownloadToUnitName);
                        // Find returns null until such a device is listed, so the job waits on
                        // every tick with no time limit.
                        if (ThisJob.MyDevice != null)
                        {
                            Console.Items.Add("      Found Device");
                            ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        }
                        break;
                    case "DownloadToDevice":
                        // DoDownload raises RepliesPending before the next tick, so
                        // WaitForDownloadCompletion cannot see zero too early while requests are
                        // still queued.
                        ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        Console.Items.Add("      Downloading " + DoDownload(ThisJob, "WriteSingle") + " Parameters");
                        break;
                    case "WaitForDownloadCompletion":
                        // With no parameters DoDownload queues nothing, so the count is already
                        // zero and this step passes on the next tick.
                        if (ThisJob.RepliesPending == 0)
                        {
                            foreach (ParameterClass PC in ThisJob.ParameterSet.Parameters)
                                Console.Items.Add((PC.Written == "Yes" ? "      Written: " : "      Write Failed: ") + PC.Name + " = " + PC.Value.String);
                            ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        }
                        break;
                    case "Verify":
                        // The write step sets Written on every parameter of the set, so the
                        // read-back choice that DoDownload makes here depends only on this run.
                        ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        Console.Items.Add("      Verifying " + DoDownload(ThisJob, "ReadSingle") + " Parameters");
                        break;
                    case "WaitForVerifyCompletion":
                        if (ThisJob.RepliesPending == 0)
                        {
                            // Only parameters that were written are checked, so write failures
                            // already listed are not listed again here.
                            foreach (ParameterClass PC in ThisJob.ParameterSet.Parameters)
                                if (PC.Written == "Yes" && PC.Verified != "Yes") Console.Items.Add("      Not Verified: " + PC.Name + " = " + PC.Value.String);
                            Console.Items.Add("      Download Complete");
                            ThisJob.State = ThisJob.ActionSequence.Dequeue();
                        }
                        break;
                    case "End":
                        // Removing shifts the later jobs down by one, so the job after this one is
                        // skipped on this tick and runs on the next.
                        Jobs.Remove(ThisJob);
                        break;
                    case "ExitProgram":
                        // Ends the process with exit code 22 without running the normal form
                        // shutdown. The forms are disposed and finalized first: Mono's finalizers
                        // of undisposed window buffers crash at exit (code 255).
                        foreach (Form F in Application.OpenForms.Cast<Form>().ToArray()) F.Dispose();
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        Environment.Exit(22);
                        break;
                    // An empty state name sends the job to "Idle", where it waits.
                    case "":
                        ThisJob.State = "Idle";
                        break;
                    // States with no case here, such as "UpLoadFromDevice", land here and the job is
                    // removed.
                    default:
                        Console.Items.Add("      Faulty Job State");
                        Jobs.Remove(ThisJob);
                        break;
                }
            }
        }

        /// <summary>
        /// Kicks off the job sequence for upload from a device.
        /// </summary>
        public void UploadDeviceToTab(string DeviceName, DeviceClass Device)
        {
            Console.Items.Add("Task: UpLoad Device to Tab");
            Console.Items.Add("      Device: " + DeviceName);
            // The device passed in is stored on the job, and the upload name later becomes the
            // tab's title in DoRefreshTab.
            JobClass ThisJob = new JobClass();
            ThisJob.ActionSequence.Enqueue("CreateParameterSet");
            ThisJob.ActionSequence.Enqueue("LoadParameterSetFromTemplate");
            ThisJob.ActionSequence.Enqueue("CreateTab");
            ThisJob.ActionSequence.Enqueue("PutParameterSetOnTab");
            ThisJob.ActionSequence.Enqueue("RefreshTab");
            ThisJob.ActionSequence.Enqueue("UpLoadFromDevice");
            ThisJob.ActionSequence.Enqueue("WaitForUploadCompletion");
            ThisJob.ActionSequence.Enqueue("End");
            ThisJob.UploadFromUnitName = DeviceName;
            ThisJob.MyDevice = Device;
            ThisJob.State = "Start";
            Jobs.Add(ThisJob);
        }
        public void LoadFileToTab(string FileName, string FullFileName)
        {
            Console.Items.Add("Task: Load File to Tab");

            JobClass ThisJob = new JobClass();
            ThisJob.ActionSequence.Enqueue("CreateParameterSet");
            ThisJob.ActionSequence.Enqueue("LoadParameterSetFromFile");
            ThisJob.ActionSequence.Enqueue("CreateTab");
            ThisJob.ActionSequence.Enqueue("PutParameterSetOnTab");
            ThisJob.ActionSequence.Enqueue("RefreshTab");
            ThisJob.ActionSequence.Enqueue("End");
            ThisJob.LoadFromFileName = FileName;
            ThisJob.FullLoadFileName = FullFileName;
            // Without a device name, DoRefreshTab takes the tab title from the ModelNumber of the
            // loaded set.
            ThisJob.MyDevice = null;
            ThisJob.State = "Start";
            Jobs.Add(ThisJob);
        }
        /// <summary>
        /// Both arguments are ignored; the job filters the selected tab.
        /// </summary>
        public void FilterTab(string FileName, string FullFileName)
        {
            Console.Items.Add("Task: Load File to Tab");

            JobClass ThisJob = new JobClass();
            ThisJob.ActionSequence.Enqueue("FilterAndSort");
            ThisJob.ActionSequence.Enqueue("WaitForFilterCompletion");
            ThisJob.ActionSequence.Enqueue("End");
            ThisJob.LoadFromFileName = "";
            ThisJob.FullLoadFileName = "";
            ThisJob.MyDevice = null;
            // The cast throws if the selected tab is not a ParameterTabControlClass; the tab is
            // fixed now, not when the step runs.
            ThisJob.MyTab = (ParameterTabControlClass)ParameterTabs.MyTabs.SelectedTab;
            ThisJob.State = "Start";
            Jobs.Add(ThisJob);
        }
        public void LoadFileAndDownloadToDevice(string FileName,string FullFileName, DeviceClass Device)
        {
            Console.Items.Add("Task: Load File to Tab and Download to Device");
            // Device must not be null: its model number and zone are read here and stored for the
            // download steps.
            Console.Items.Add("      Device: " + Device.DeviceInfo.ModelNumber);
            Console.Items.Add("      Zone: " + Device.DeviceInfo.Zone);

            JobClass ThisJob = new JobClass();
            ThisJob.ActionSequence.Enqueue("CreateParameterSet");
            ThisJob.ActionSequence.Enqueue("LoadParameterSetFromFile");
            ThisJob.ActionSequence.Enqueue("CreateTab");
            ThisJob.ActionSequence.Enqueue("PutParameterSetOnTab");
            ThisJob.ActionSequence.Enqueue("RefreshTab");
            ThisJob.ActionSequence.Enqueue("DownloadToDevice");
            ThisJob.ActionSequence.Enqueue("WaitForDownloadCompletion");
            ThisJob.ActionSequence.Enqueue("Verify");
            ThisJob.ActionSequence.Enqueue("WaitForVerifyCompletion");
            ThisJob.ActionSequence.Enqueue("End");
            ThisJob.LoadFromFileName = FileName;
            ThisJob.FullLoadFileName = FullFileName;
            ThisJob.DownloadToUnitName = Device.DeviceInfo.ModelNumber;
            ThisJob.MyDevice = Device;
            ThisJob.State = "Start";
            Jobs.Add(ThisJob);
        }
        /// <summary>
        /// Runs without a dialog: MyDevice is left unset until FindSpecifiedDevice finds a device
        /// whose model number equals DeviceName. The job ends by exiting the process rather than by
        /// "End".
        /// </summary>
        public void CommandLineJob(string RelativeFileName,string DeviceName)
        {
            Console.Items.Add("Task: Load File to Tab and Download to Device");
            Console.Items.Add("      Device: " + DeviceName);
            
            JobClass ThisJob = new JobClass();
            ThisJob.ActionSequence.Enqueue("CreateParameterSet");
            ThisJob.ActionSequence.Enqueue("LoadParameterSetFromFile");
            ThisJob.ActionSequence.Enqueue("CreateTab");
            ThisJob.ActionSequence.Enqueue("PutParameterSetOnTab");
            ThisJob.ActionSequence.Enqueue("RefreshTab");
            ThisJob.ActionSequence.Enqueue("PromptWaitingForDevice");
            ThisJob.ActionSequence.Enqueue("FindSpecifiedDevice");
            ThisJob.ActionSequence.Enqueue("DownloadToDevice");
            ThisJob.ActionSequence.Enqueue("WaitForDownloadCompletion");
            ThisJob.ActionSequence.Enqueue("Verify");
            ThisJob.ActionSequence.Enqueue("WaitForVerifyCompletion");
            ThisJob.ActionSequence.Enqueue("ExitProgram");
            ThisJob.LoadFromFileName = RelativeFileName;
            // The relative name is also used as the full path, so it is resolved against the
            // current working directory.
            ThisJob.FullLoadFileName = RelativeFileName;
            ThisJob.DownloadToUnitName = DeviceName;
            ThisJob.State = "Start";
            Jobs.Add(ThisJob);
        }
        /// <summary>
        /// Sends an existing set with no file or tab steps; only the download and read-back steps
        /// run.
        /// </summary>
        public void DownloadToDevice(DeviceClass Device, ParameterSetClass DownloadParameterSet)
        {
            Console.Items.Add("Task: Download from Tab to Device ");
            Console.Items.Add("      Device: " + Device.DeviceInfo.ModelNumber);
            Console.Items.Add("      Zone: " + Device.DeviceInfo.Zone);

            JobClass ThisJob = new JobClass();
            ThisJob.ActionSequence.Enqueue("DownloadToDevice");
            ThisJob.ActionSequence.Enqueue("WaitForDownloadCompletion");
            ThisJob.ActionSequence.Enqueue("Verify");
            ThisJob.ActionSequence.Enqueue("WaitForVerifyCompletion");
            ThisJob.ActionSequence.Enqueue("End");
            ThisJob.DownloadToUnitName = Device.DeviceInfo.ModelNumber;
            ThisJob.MyDevice = Device;
            // The caller's set is used as given, so its parameters' Written and Verified fields
            // are overwritten by this job.
            ThisJob.ParameterSet = DownloadParameterSet;
            ThisJob.State = "Start";
            Jobs.Add(ThisJob);
        }
        public void UploadAndSave(string DeviceName, string FileName, DeviceClass Device)
        {
            Console.Items.Add("Task: Upload from Device and Save to File");
            Console.Items.Add("      Device: " + DeviceName);

            JobClass ThisJob = new JobClass();
            ThisJob.ActionSequence.Enqueue("SelectSaveFile");
            ThisJob.ActionSequence.Enqueue("WaitingForFileSelect");
            ThisJob.ActionSequence.Enqueue("CreateParameterSet");
            ThisJob.ActionSequence.Enqueue("LoadParameterSetFromTemplate");
            ThisJob.ActionSequence.Enqueue("CreateTab");
            ThisJob.ActionSequence.Enqueue("PutParameterSetOnTab");
            ThisJob.ActionSequence.Enqueue("RefreshTab");
            ThisJob.ActionSequence.Enqueue("UpLoadFromDevice");
            ThisJob.ActionSequence.Enqueue("WaitForUploadCompletion");
            ThisJob.ActionSequence.Enqueue("SaveToFile");
            ThisJob.ActionSequence.Enqueue("End");
            ThisJob.UploadFromUnitName = DeviceName;
            ThisJob.MyDevice = Device;
            ThisJob.State = "Start";
            Jobs.Add(ThisJob);
        }
        public void Save(string DeviceName, string FileName, ParameterSetClass ParamSet)
        {
            Console.Items.Add("Task: Save Tab to File");

            JobClass ThisJob = new JobClass();
            ThisJob.ActionSequence.Enqueue("SelectSaveFile");
            ThisJob.ActionSequence.Enqueue("WaitingForFileSelect");
            ThisJob.ActionSequence.Enqueue("SaveToFile");
            ThisJob.ActionSequence.Enqueue("End");
            ThisJob.UploadFromUnitName = DeviceName;
            ThisJob.SaveToFileName = FileName;
            ThisJob.ParameterSet = ParamSet;
            // This writes into the caller's set, so its ModelNumber takes the device name before
            // the file is chosen.
            ThisJob.ParameterSet.ModelNumber = DeviceName;
            ThisJob.State = "Start";
            Jobs.Add(ThisJob);
        }
        /// <summary>
        /// The DoXxxx methods that follow are for microscopic actions within the state machine.
        /// </summary>
        private void DoCreateTab(JobClass Job)
        {
            // The tab is created under the set's ModelNumber, so the parameter set must exist and
            // be loaded before this step.
            Job.MyTab = ParameterTabs.AddTab(Job.ParameterSet.ModelNumber);
            Job.MyTab.MyParameterSet = Job.ParameterSet;
            Job.MyTab.Text = Job.ParameterSet.ModelNumber;
          
        }
        private void DoRefreshTab(JobClass Job)
        {
            // The selected tab changes first, so that the title set next goes to this job's tab.
            Job.MyTab.Select();
            ParameterTabs.MyTabs.SelectedTab = Job.MyTab;
            if (Job.UploadFromUnitName != null && Job.UploadFromUnitName != "")ParameterTabs.MyTabs.SelectedTab.Text = Job.UploadFromUnitName;
            else ParameterTabs.MyTabs.SelectedTab.Text = Job.MyTab.MyParameterSet.ModelNumber;
            // BuildPage and RefreshTab look the tab up by its Text, so the title must be settled
            // first.
            ParameterTabs.BuildPage(Job.MyTab.Text);
            ParameterTabs.RefreshTab(Job.MyTab.Text);
            
        }
        /// <summary>
        /// Queues one WriteSingle per parameter of the set, or with "ReadSingle" one read-back per
        /// parameter whose write succeeded, each counted in RepliesPending until it answers; returns
        /// how many were queued.
        /// </summary>
        private int DoDownload(JobClass Job, string Command)
        {
            int Count = 0;
            foreach (ParameterClass PC in Job.ParameterSet.Parameters)
            {
                // Example: if two of three writes succeeded, "ReadSingle" queues two reads and
                // returns 2.
                if (Command == "ReadSingle" && PC.Written != "Yes") continue;
                Transaction T = new Transaction();
                T.Command = Command;
                T.Address = Job.MyDevice.DeviceInfo.Zone;
                T.Class = PC.Class;
                T.Member = PC.Member;
                T.Instance = PC.Instance;
                T.Param = PC;
                T.Device = Job.MyDevice;
                T.WatbusDevice = Job.MyDevice.WatbusDevice;
                T.Connection = Job.MyDevice.WatbusConnections[0];
                // Every request, including a read, carries the parameter's current value as the
                // value to write.
                PC.WriteValue = PC.Value;
                OnLineParamEditorClass.SetWriteValue(T, PC);
                if (Command == "WriteSingle") T.WriteCallback = Job.DownloadResponse;
                else T.ReadCallback = Job.VerifyResponse;
                // Raised before QueueRequest, because a fast reply on the worker thread could
                // otherwise lower the counter before it was raised.
                Interlocked.Increment(ref Job.RepliesPending);
                Job.MyDevice.TransManagerRef.QueueRequest(T);
                Count++;
            }
            return Count;
        }
    }
}
