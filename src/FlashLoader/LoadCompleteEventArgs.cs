using System;

namespace ModbusEditor.FlashLoader
{
    /// <summary>
    /// This class is added to the API to provide more information upon Firmware file load completion.
    /// </summary>
    public class LoadCompleteEventArgs : EventArgs
    {
        // ----------------- Private Variables of LoadCompleteEventArgs ----------------- //
        #region Private Variables
        /// <summary>
        /// Set to the number of SRecords which make up the firmware file.
        /// </summary>
        private uint recordCount;

        /// <summary>
        /// Set to the number of actual Data SRecords in the firmware file.
        /// </summary>
        private uint dataCount;
        #endregion

        // ----------------- Public Variables of LoadCompleteEventArgs ----------------- //
        #region Public Constructors
        /// <summary>
        /// Set the private variables of this class.
        /// </summary>
        /// <param name="RecordCount">The number of SRecords which make up the contents of the firmware file.</param>
        /// <param name="DataCount">The number of Data SRecords which make up the contents of the firmware file.</param>
        public LoadCompleteEventArgs(uint RecordCount, uint DataCount)
        {
            // The values are copies, so a later reset of the static counters does not change them.
            recordCount = RecordCount;
            dataCount = DataCount;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Returns the total number of SRecords in the file.
        /// </summary>
        public uint RecordCount { get { return recordCount; } }

        /// <summary>
        /// Returns the number of Data SRecords in the file.
        /// </summary>
        public uint DataCount { get { return dataCount; } }
        #endregion
    }
}
