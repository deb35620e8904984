/*
 * Runs a highest-priority background thread, started by the constructor, that wakes once a second
 * to check TerminateFlag and ends when Terminate sets it.
 */
using System.Windows.Forms;
using System.Threading;

namespace ModbusEditor
{
    class PollingServiceClass
    {
        private Thread PollingThread;
        public bool TerminateFlag;

        public PollingServiceClass()
        {
            TerminateFlag = false;

            // Initialize worker thread
            PollingThread = new Thread(PollingTask);

            // Raise its priority
            PollingThread.Priority = ThreadPriority.Highest;

            // Start it up
            PollingThread.Start();
        }

        private void PollingTask()
        {
            while(!TerminateFlag)
            {
                // Terminate takes effect within about one second, the length of this sleep.
                Thread.Sleep(1000);
            }
        }

        public void Terminate()
        {
            TerminateFlag = true;
        }
    }
}
