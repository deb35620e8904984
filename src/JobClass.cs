/*
 * Holds the data for one queued job: its current state name, the queue of step names still to run,
 * file names, target tab, device and parameter set. JobServiceClass reads this data and advances
 * it on each timer tick. Its two step helpers show the save dialog and raise a filter request on
 * the job's tab.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace ModbusEditor
{
    public class JobClass
    {
        public String State;
        public Queue<String> ActionSequence;
        public String LoadFromFileName;
        public String FullLoadFileName;
        public String UploadFromUnitName;
        public String DownloadToUnitName;
        public String SaveToFileName;
        public String FullSaveFileName;
        public ParameterTabControlClass MyTab;
        public DeviceClass MyDevice;
        public ParameterSetClass ParameterSet;
        /// <summary>
        /// Set to false when the save dialog opens and to true only after a file is chosen; the
        /// WaitingForFileSelect step polls it.
        /// </summary>
        public bool FileSelectComplete;
        /// <summary>
        /// Assigned by the service on every tick, so both helpers log to the service's list box.
        /// </summary>
        public ListBox Console;
        
        public JobClass()
        {
            this.ActionSequence = new Queue<string>();
            this.State = "Idle";
        }
        public void DoSelectSaveFile()
        {
            this.FileSelectComplete = false;
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            saveFileDialog1.DefaultExt = "*.csv";
            saveFileDialog1.Filter = "Save as csv|*.csv";
            saveFileDialog1.CheckPathExists = true;
            saveFileDialog1.Title = "Enter a file name for parameters.";
            // The dialog opens in the ConfigFiles folder under the current working directory.
            saveFileDialog1.InitialDirectory = Directory.GetCurrentDirectory() + @"\ConfigFiles";
            saveFileDialog1.AddExtension = true;
            if (saveFileDialog1.ShowDialog() != DialogResult.OK)
            {
                Console.Items.Add("Cancelled");
                // On cancel, the remaining steps are dropped and the job goes to End at once: its
                // state is already WaitingForFileSelect, which would wait for ever.
                while (ActionSequence.Count > 0)
                    ActionSequence.Dequeue();
                this.State = "End";
            }
            else
            {
                SaveToFileName = Path.GetFileName(saveFileDialog1.FileName);
                this.FullSaveFileName = saveFileDialog1.FileName;
                Console.Items.Add("      File: " + SaveToFileName);
                FileSelectComplete = true;
            }
            saveFileDialog1.Dispose();

        }
        public void DoFilterAndSort()
        {
            // Only raises the flag; the job's WaitForFilterCompletion step then waits until it is
            // false again.
            MyTab.FilterRequested = true;
            Console.Items.Add("      Applying Filters");
        }
    }
}
