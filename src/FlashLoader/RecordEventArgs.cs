using System;

namespace ModbusEditor.FlashLoader
{
    /// <summary>
    /// This class is added to the API to provide the information about the SRecord which is being parsed during file import.
    /// </summary>
    public class RecordEventArgs : EventArgs
    {
        // ----------------- Private Variables of RecordEventArgs ----------------- //
        #region Private Variables
        /// <summary>
        /// The current SRecord which is being parsed during the parsing of the S-Record file.
        /// </summary>
        private SRecord.AbstractSRecord record;
        #endregion

        // ----------------- Public Variables of RecordEventArgs ----------------- //
        #region Public Constructors
        /// <summary>
        /// Sets the internal variable to the new SRecord.
        /// </summary>
        /// <param name="Record">An SRecord object.</param>
        public RecordEventArgs(SRecord.AbstractSRecord Record)
        {
            // The reference is kept, not copied, so later changes to the record, such as setting
            // Next, are visible through it.
            record = Record;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Contains a reference to the last SRecord which has been parsed into an object.
        /// </summary>
        public SRecord.AbstractSRecord Record { get { return record; } }
        #endregion

        #region Public Methods
        public override string ToString()
        {
            // Returns a fixed label instead of describing the record.
            return "RecordEventArgs.ToString";
        }
        #endregion
    }
}
