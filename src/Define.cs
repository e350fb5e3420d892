/*
 * Data structures shared between the pages and the record table.
 */
using System;

public class Define
{
    /// <summary>
    /// The conditions of the record search form, as Default.aspx gathers them for
    /// Record.MakeCondition. Channel and Ext hold lists of quoted values ('01','02') or "NULL".
    /// </summary>
    [Serializable]
    public struct RecordSearchConditionInfo
    {
        public string ChannelNumber;
        public string Channel;
        public string Ext;
        public string DurationCompare;
        public string RecordDurationOver;
        public string Department;
        public string UserName;
        public string DialNumber;
        public string Note;
        public string RecordStartDate;
        public string RecordStartTime;
        public string RecordEndDate;
        public string RecordEndTime;
        public bool CallIn;
        public bool CallOut;
        public bool OutNoAnswer;
        public bool NoAnswer;
        public bool Audio;
        public bool ImportRecord;
        public bool NormalRecord;

        /// <summary>
        /// x is unused; sets the strings to empty and the booleans to false.
        /// </summary>
        public RecordSearchConditionInfo(int x)
        {
            ChannelNumber = "";
            Channel = "";
            Ext = "";
            DurationCompare = "";
            RecordDurationOver = "";
            Department = "";
            UserName = "";
            DialNumber = "";
            Note = "";
            RecordStartDate = "";
            RecordStartTime = "";
            RecordEndDate = "";
            RecordEndTime = "";
            CallIn = false;
            CallOut = false;
            OutNoAnswer = false;
            NoAnswer = false;
            Audio = false;
            ImportRecord = false;
            NormalRecord = false;
        }
    }
}
