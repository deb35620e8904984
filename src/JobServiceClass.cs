/*
 * Runs queued jobs as state machines named by strings, driven by a 200 ms Windows Forms timer.
 * Each public task method logs a heading, builds a JobClass whose queue lists its steps in order,
 * fills in the file, device or parameter-set fields and adds the job in state Start.
 * ProcessActions then moves each job at most one step per tick, dequeuing the next state name as
 * it goes. Steps that wait for a file choice, filter completion or device discovery leave the
 * state unchanged until their condition holds. Jobs share the Console list box, ParameterTabs and
 * DiscoveryService, which must be assigned before a step that uses them runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using ModbusEditor;
using Watlow.EZZone.Watbus;

namespace ModbusEditor
{
    public class JobServiceClass
    {
        /// <summary>
        /// Jobs in progress; a job leaves this list when it reaches End or an unknown state name.
        /// </summary>
        public List<JobClass> Jobs;
        /// <summary>
        /// A Windows Forms timer, so ticks run on the UI thread and steps can touch controls
        /// directly.
        /// </summary>
        private Timer ActionTimer;
        public ParameterTabsClass ParameterTabs;   
        public ListBox Console;
        public DiscoveryServiceClass DiscoveryService;

        /// <summary>
        /// The timer starts here, before any field is set; with no jobs in the list a tick does
        /// nothing, so that is harmless.
        /// </summary>
        public JobServiceClass()
        {
            this.Jobs = new List<JobClass>();
            ActionTimer = new Timer();
            ActionTimer.Interval = 200;
            ActionTimer.Tick += ProcessActions;
            ActionTimer.Enabled = true;
        }
        /// <summary>
        /// Jobs keep their states; nothing advances until the timer is enabled again.
        /// </summary>
        public void Stop()
        {
            ActionTimer.Enabled = false;
        }
        /// <summary>
        /// Advances every job by one state per tick. For example, LoadFileToTab takes seven ticks,
        /// about 1.4 s: Start, CreateParameterSet, LoadParameterSetFromFile, CreateTab,
        /// PutParameterSetOnTab, RefreshTab, then End removes it.
        /// </summary>
        public void ProcessActions(object sender, EventArgs e)
        {
            for (int i = 0; i < Jobs.Count; i++)
            {
                JobClass Job = Jobs[i];
                
				// Refreshed on every tick, so the job's helper methods log to the service's
				// console.
				Job.Console = Console;
                switch(Job.State)
                {
                    case "Idle":
                        break;
                    // Start does no work; it only pops the first real step.
                    case "Start":
                        // Most cases set the next state before doing their work, so the work
                        // itself can still override the state, as a cancelled save dialog does by
                        // setting End.
                        Job.State = Job.ActionSequence.Dequeue();
                        break;
                    // Polls until DoSelectSaveFile reports a chosen file; a cancel never gets
                    // here, because the job has already moved to End.
                    case "WaitingForFileSelect":
                        if (Job.FileSelectComplete)
                        {
                            Job.State = Job.ActionSequence.Dequeue();
                        }
                        break;
                    case "CreateParameterSet":
                        Job.State = Job.ActionSequence.Dequeue();
                        // Every sequence that later loads, creates a tab or puts the set on a tab
                        // runs this step first. DownloadToDevice and Save are the exceptions: they
                        // are handed a parameter set instead.
                        Job.ParameterSet = new ParameterSetClass();
                        this.Console.Items.Add("      Parameter Set Created");
                        break;
                    case "LoadParameterSetFromFile":
                        Job.State = Job.ActionSequence.Dequeue();
                        // Emptied before loading, so the set holds only what the file supplies.
                        Job.ParameterSet.Parameters.Clear();
                        Job.ParameterSet.LoadFromFile(Job.FullLoadFileName, false);
                        break;
                    // Only advances; the set is left as CreateParameterSet made it.
                    case "LoadParameterSetFromTemplate":
                        Job.State = Job.ActionSequence.Dequeue();
                        break;
                    case "CreateTab":
                        Job.State = Job.ActionSequence.Dequeue();
                        this.DoCreateTab(Job);
                        Console.Items.Add("      Tab Created");
                        break;
                    case "PutParameterSetOnTab":
                        Job.State = Job.ActionSequence.Dequeue();
                        Job.MyTab.MyParameterSet = Job.ParameterSet;
                        Console.Items.Add("      Parameters added to tab");
                        break;
                    case "RefreshTab":
                        Job.State = Job.ActionSequence.Dequeue();
                        this.DoRefreshTab(Job);
                        break;
                    case "DiscoverClasses":
                        Job.State = Job.ActionSequence.Dequeue();
                        break;
                    // Dequeuing first puts the job in WaitingForFileSelect before the modal dialog
                    // opens. Ticks that arrive while the dialog is up therefore find
                    // FileSelectComplete false and wait.
                    case "SelectSaveFile":
                        Job.State = Job.ActionSequence.Dequeue();
                        Job.DoSelectSaveFile();
                        break;
                    // Writes first and advances afterwards, using the full path chosen in the
                    // dialog.
                    case "SaveToFile":
                        Job.ParameterSet.SaveToFile(Job.FullSaveFileName); 
                        Job.State = Job.ActionSequence.Dequeue();
                        break;
                    // Raises the tab's filter flag, then moves on to WaitForFilterCompletion.
                    case "FilterAndSort":
                        Job.DoFilterAndSort();
                        Job.State = Job.ActionSequence.Dequeue();
                        break;
                    // Polls each tick until the tab's FilterRequested flag has gone false.
                    case "WaitForFilterCompletion":
						if (!Job.MyTab.FilterRequested)
						{
							Console.Items.Add("      List Filtered");
							Job.State = Job.ActionSequence.Dequeue();
						}
						break;
					// A separate step, so the message is logged once even though the search that
					// follows may poll for many ticks.
					case "PromptWaitingForDevice":
						Console.Items.Add("      Waiting for Device");
						Job.State=Job.ActionSequence.Dequeue();
						break;
						case "FindSpecifiedDevice":
						// Waits until a device whose model number is DownloadToUnitName is listed.
						Job.MyDevice = DiscoveryService.DevicesRef.Find(d => d.DeviceInfo.ModelNumber == Job.DownloadToUnitName);
						// Until a matching device appears, the state stays put and the search
						// repeats on every tick.
						if(Job.MyDevice != null)
						{
                        Console.Items.Add("      Found Device");
							Job.State=Job.ActionSequence.Dequeue();
						}
						break;
					// Each sequence except CommandLineJob's ends here, and this case does not
					// dequeue, so the queue is never read past its end.
					case "End":
                        Jobs.Remove(Job);
                        break;
                    // Ends the whole process from inside the tick with exit code 22; no later step
                    // or job runs.
                    case "ExitProgram":
                        Environment.Exit(22);
                        break;
                    // An empty state becomes Idle, which later ticks skip; the job stays in the
                    // list.
                    case "":
                        Job.State = "Idle";
                        break;
                    // Any state name without a case logs a message and drops the job together with
                    // the rest of its queue.
                    default:
                        Console.Items.Add("      Faulty Job State");
                        Jobs.Remove(Job);
                        break;
                }
            }
        }
        /// <summary>
        /// UploadFromUnitName is set, so DoRefreshTab later names the tab after DeviceName rather
        /// than after the set's model number.
        /// </summary>
        public void UploadDeviceToTab(String DeviceName, DeviceClass Device)
        {
            Console.Items.Add("Task: UpLoad Device to Tab");
            Console.Items.Add("      Device: " + DeviceName);

            JobClass Job = new JobClass();

            Job.ActionSequence.Enqueue("CreateParameterSet");
            Job.ActionSequence.Enqueue("LoadParameterSetFromTemplate");
            Job.ActionSequence.Enqueue("CreateTab");
            Job.ActionSequence.Enqueue("PutParameterSetOnTab");
            Job.ActionSequence.Enqueue("RefreshTab");
            Job.ActionSequence.Enqueue("UpLoadFromDevice");
            Job.ActionSequence.Enqueue("WaitForUploadCompletion");
            Job.ActionSequence.Enqueue("End");

            Job.UploadFromUnitName = DeviceName;
            Job.MyDevice = Device;
            Job.State = "Start";
            Jobs.Add(Job);
        }
        /// <summary>
        /// No upload name is given, so the tab ends up named after the loaded set's ModelNumber.
        /// </summary>
        public void LoadFileToTab(String FileName, String FullFileName)
        {
            Console.Items.Add("Task: Load File to Tab");

            JobClass Job = new JobClass();

            Job.ActionSequence.Enqueue("CreateParameterSet");
            Job.ActionSequence.Enqueue("LoadParameterSetFromFile");
            Job.ActionSequence.Enqueue("CreateTab");
            Job.ActionSequence.Enqueue("PutParameterSetOnTab");
            Job.ActionSequence.Enqueue("RefreshTab");
            Job.ActionSequence.Enqueue("End");

            Job.LoadFromFileName = FileName;
            Job.FullLoadFileName = FullFileName;
            Job.MyDevice = null;
            Job.State = "Start";
            Jobs.Add(Job);
        }

        /// <summary>
        /// The tab is captured when this is called, so a different tab selected before the step
        /// runs is not the one filtered.
        /// </summary>
        public void FilterTab(String FileName, String FullFileName)
        {
            Console.Items.Add("Task: Load File to Tab");

            JobClass Job = new JobClass();

            Job.ActionSequence.Enqueue("FilterAndSort");
            Job.ActionSequence.Enqueue("WaitForFilterCompletion");
            Job.ActionSequence.Enqueue("End");

            Job.LoadFromFileName = "";
            Job.FullLoadFileName = "";
            Job.MyDevice = null;
            // The job filters the selected tab.
            Job.MyTab = (ParameterTabControlClass)ParameterTabs.MyTabs.SelectedTab;
            Job.State = "Start";
            Jobs.Add(Job);
        }
        /// <summary>
        /// DownloadToUnitName is taken from the device's model number; the loaded file gets its own
        /// tab before the device steps.
        /// </summary>
        public void LoadFileAndDownloadToDevice(String FileName, String FullFileName, DeviceClass Device)
        {
            Console.Items.Add("Task: Load File to Tab and Download to Device");
            Console.Items.Add("      Device: " + Device.DeviceInfo.ModelNumber);
            Console.Items.Add("      Zone: " + Device.DeviceInfo.Zone);

            JobClass Job = new JobClass();

            Job.ActionSequence.Enqueue("CreateParameterSet");
            Job.ActionSequence.Enqueue("LoadParameterSetFromFile");
            Job.ActionSequence.Enqueue("CreateTab");
            Job.ActionSequence.Enqueue("PutParameterSetOnTab");
            Job.ActionSequence.Enqueue("RefreshTab");
            Job.ActionSequence.Enqueue("DownloadToDevice");
            Job.ActionSequence.Enqueue("WaitForDownloadCompletion");
            Job.ActionSequence.Enqueue("Verify");
            Job.ActionSequence.Enqueue("WaitForVerifyCompletion");
            Job.ActionSequence.Enqueue("End");

            Job.LoadFromFileName = FileName;
            Job.FullLoadFileName = FullFileName;
            Job.DownloadToUnitName = Device.DeviceInfo.ModelNumber;
            Job.MyDevice = Device;
            Job.State = "Start";
            Jobs.Add(Job);
        }
		/// <summary>
		/// Uses RelativeFileName unchanged as both the short and the full file name. It waits for a
		/// device whose model number equals DeviceName and ends with ExitProgram instead of End.
		/// </summary>
		public void CommandLineJob(String RelativeFileName, String DeviceName)
		{
			Console.Items.Add("Task: Load File to Tab and Download to Device");
			Console.Items.Add("      Device: " + DeviceName);

			JobClass Job = new JobClass();
			
			Job.ActionSequence.Enqueue("CreateParameterSet");
			Job.ActionSequence.Enqueue("LoadParameterSetFromFile");
			Job.ActionSequence.Enqueue("CreateTab");
			Job.ActionSequence.Enqueue("PutParameterSetOnTab");
			Job.ActionSequence.Enqueue("RefreshTab");
			Job.ActionSequence.Enqueue("PromptWaitingForDevice");
			Job.ActionSequence.Enqueue("FindSpecifiedDevice");
			Job.ActionSequence.Enqueue("DownloadToDevice");
			Job.ActionSequence.Enqueue("WaitForDownloadCompletion");
			Job.ActionSequence.Enqueue("Verify");
			Job.ActionSequence.Enqueue("WaitForVerifyCompletion");
			Job.ActionSequence.Enqueue("ExitProgram");

			Job.LoadFromFileName = RelativeFileName;
			Job.FullLoadFileName = RelativeFileName;
			Job.DownloadToUnitName = DeviceName;
			Job.State = "Start";
			Jobs.Add(Job);
		}
		/// <summary>
		/// Sends an existing parameter set without creating a set or a tab.
		/// </summary>
		public void DownloadToDevice(DeviceClass Device, ParameterSetClass DownloadParameterSet)
        {
            Console.Items.Add("Task: Download from Tab to Device ");
            Console.Items.Add("      Device: " + Device.DeviceInfo.ModelNumber);
            Console.Items.Add("      Zone: " + Device.DeviceInfo.Zone);

            JobClass Job = new JobClass();

            Job.ActionSequence.Enqueue("DownloadToDevice");
            Job.ActionSequence.Enqueue("WaitForDownloadCompletion");
            Job.ActionSequence.Enqueue("Verify");
            Job.ActionSequence.Enqueue("WaitForVerifyCompletion");
            Job.ActionSequence.Enqueue("End");

            Job.DownloadToUnitName = Device.DeviceInfo.ModelNumber;
            Job.MyDevice = Device;
            Job.ParameterSet = DownloadParameterSet;
            Job.State = "Start";
            Jobs.Add(Job);
        }
        /// <summary>
        /// The save dialog comes first; cancelling it clears every later step, so nothing is
        /// uploaded or created.
        /// </summary>
        public void UploadAndSave(String DeviceName, String FileName, DeviceClass Device)
        {
            Console.Items.Add("Task: Upload from Device and Save to File");
            Console.Items.Add("      Device: " + DeviceName);

            JobClass Job = new JobClass();

            Job.ActionSequence.Enqueue("SelectSaveFile");
            Job.ActionSequence.Enqueue("WaitingForFileSelect");
            Job.ActionSequence.Enqueue("CreateParameterSet");
            Job.ActionSequence.Enqueue("LoadParameterSetFromTemplate");
            Job.ActionSequence.Enqueue("CreateTab");
            Job.ActionSequence.Enqueue("PutParameterSetOnTab");
            Job.ActionSequence.Enqueue("RefreshTab");
            Job.ActionSequence.Enqueue("UpLoadFromDevice");
            Job.ActionSequence.Enqueue("WaitForUploadCompletion");
            Job.ActionSequence.Enqueue("SaveToFile");
            Job.ActionSequence.Enqueue("End");

            Job.UploadFromUnitName = DeviceName;
            Job.MyDevice = Device;
            Job.State = "Start";
            Jobs.Add(Job);
        }
        /// <summary>
        /// Writes DeviceName into the given set's ModelNumber before the job is queued.
        /// </summary>
        public void Save(String DeviceName, String FileName, ParameterSetClass ParamSet)
        {
            Console.Items.Add("Task: Save Tab to File");

            JobClass Job = new JobClass();
            
            Job.ActionSequence.Enqueue("SelectSaveFile");
            Job.ActionSequence.Enqueue("WaitingForFileSelect");
            Job.ActionSequence.Enqueue("SaveToFile");
            Job.ActionSequence.Enqueue("End");

            Job.UploadFromUnitName = DeviceName;
            Job.SaveToFileName = FileName;
            Job.ParameterSet = ParamSet;
            // Assigned on the set object passed in by the caller, not on a copy.
            Job.ParameterSet.ModelNumber = DeviceName;

            Job.State = "Start";
            Jobs.Add(Job);
        }

        /// <summary>
        /// Needs Job.ParameterSet already set; the new tab is labelled with the set's model number.
        /// </summary>
        private void DoCreateTab(JobClass Job)
        {
            Job.MyTab = ParameterTabs.AddTab(Job.ParameterSet.ModelNumber);
            Job.MyTab.MyParameterSet = Job.ParameterSet;
            Job.MyTab.Text = Job.ParameterSet.ModelNumber;           
        }
        /// <summary>
        /// The tab text must be settled before BuildPage and RefreshTab, because both are called
        /// with that text.
        /// </summary>
        private void DoRefreshTab(JobClass Job)
        {
            Job.MyTab.Select();
            ParameterTabs.MyTabs.SelectedTab = Job.MyTab;
            // A non-empty upload name takes priority; otherwise the parameter set's model number
            // is used.
            if(Job.UploadFromUnitName!=null && Job.UploadFromUnitName!="")
            ParameterTabs.MyTabs.SelectedTab.Text = Job.UploadFromUnitName;
            else
            ParameterTabs.MyTabs.SelectedTab.Text = Job.MyTab.MyParameterSet.ModelNumber;
            ParameterTabs.BuildPage(Job.MyTab.Text);
            ParameterTabs.RefreshTab(Job.MyTab.Text);
        }
    }
}
