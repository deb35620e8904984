/*
 * Starts the Windows Forms application. It registers a handler that shows unhandled exceptions in
 * a message box, then runs Form3 and, after it closes, Form1, giving each the command-line
 * arguments through its Tag.
 */
using System;
using System.Windows.Forms;


namespace ModbusEditor
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Set up exception handler for this thread
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);

            // Enable Vista-style visual effects
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Application.Run blocks until this form closes, so Form1 is created only after Form3
            // is gone.
            Form Form3Instance = new Form3();
            Form3Instance.Tag = args;
            Application.Run(Form3Instance);
            
            Form Form1Instance = new Form1();
            Form1Instance.Tag = args;
            Application.Run(Form1Instance);
        }

        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            MessageBox.Show("Low-level application error detected.  Please disable any virtual comm ports on your PC: " + e.Message);
        }
    }
}
