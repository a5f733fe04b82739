/*
 * Keeps a list of ScheduledStrategy items that is saved to and loaded from an XML file, and works
 * out from the local clock which item's daily time window is due. Load and Save serialize the
 * whole list as one array and record FileName on success. State() is built for repeated calls:
 * each call compares the current second of the day with every item's start and stop times and
 * advances a small state machine, setting CurrentStrategyIndex to the item being waited on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ClassLib.Core
{
    public class CScheduledTasks : ICollection<ScheduledStrategy>
    {
        public const string TITLE = "Scheduled Strategies";
        public const string DEFAULT_NAME = "schedule";
        public const string DEFAULT_EXT = ".sch";

        public string ScheduledStrategiesName
        {
            // Only the name part of FileName, extension included; empty when no file has been
            // loaded or saved.
            get { return ((FileName == null) ? string.Empty : new FileInfo(FileName).Name); }
        }
        
        public string FileName;
        /// <summary>
        /// -1 means no item is selected; State() sets it when it begins waiting for the next start.
        /// </summary>
        public int CurrentStrategyIndex = -1;

        private List<ScheduledStrategy> m_innerCollection;
        private ENUM_RUNNIG_STATE m_state;

        public CScheduledTasks()
        {
            m_state = ENUM_RUNNIG_STATE.UNKNOWN;
            CurrentStrategyIndex = -1;
            m_innerCollection = new List<ScheduledStrategy>();
        }

        public CScheduledTasks(string fileName)
        {
            m_state = ENUM_RUNNIG_STATE.UNKNOWN;
            CurrentStrategyIndex = -1;
            // A failed Load has already left an empty list; a null name skips Load, so the list is
            // created here.
            if (fileName == null || !Load(fileName)) 
                m_innerCollection = new List<ScheduledStrategy>();
        }

        ~CScheduledTasks()
        {
            if (m_innerCollection != null)
                m_innerCollection.Clear();
        }

        private ScheduledStrategy[] Get()
        {
            if (m_innerCollection == null)
                return null;
            return m_innerCollection.ToArray();
        }

        public ENUM_RUNNIG_STATE State()
        {
            // With no items the machine is reset, so the next non-empty call starts again from
            // UNKNOWN.
            if (m_innerCollection == null || m_innerCollection.Count == 0)
            {
                m_state = ENUM_RUNNIG_STATE.UNKNOWN;
                CurrentStrategyIndex = -1;
                return m_state;
            }

            DateTime now = DateTime.Now;
            // Seconds since local midnight, from 0 to 86399.
            int t = (((now.Hour * 60) + now.Minute) * 60) + now.Second;
            int runningIndex = -1;
            int nextIndex = -1;
            int nextStart = int.MaxValue;

            for (int i = 0; i < m_innerCollection.Count; i++)
            {
                int tStart = TimeSpanToSeconds(m_innerCollection[i].StartTimeSpan);
                int tStop = TimeSpanToSeconds(m_innerCollection[i].StopTimeSpan);
                // A stop earlier than the start means the window crosses midnight, so the stop
                // moves into the next day: start 22:00 (79200) and stop 02:00 (7200) give tStop
                // 93600.
                if (tStop < tStart)
                    tStop += 24 * 3600;

                // With that window, at 01:00 t is 3600 and 3600 + 86400 = 90000 < 93600, so the
                // item counts as running. Equal start and stop never match, and if windows overlap
                // the last matching item wins.
                if ((tStart < tStop && tStart <= t && t < tStop) || (t + 24 * 3600 < tStop))  // or after midnight in an overnight window
                    runningIndex = i;
                // Keeps the earliest start still ahead today; on equal starts the first item keeps
                // it because the comparison is strict.
                if (t < tStart && (nextStart > tStart))
                {
                    nextIndex = i;
                    nextStart = tStart;
                }
            }

            if (nextIndex == -1)
            {
                // no start left today: the earliest one, tomorrow
                for (int i = 0; i < m_innerCollection.Count; i++)
                {
                    // nextStart is still int.MaxValue here, so this finds the smallest start among
                    // all items.
                    if (TimeSpanToSeconds(m_innerCollection[i].StartTimeSpan) < nextStart)
                    {
                        nextIndex = i;
                        nextStart = TimeSpanToSeconds(m_innerCollection[i].StartTimeSpan);
                    }
                }
            }

            switch (m_state)
            {
                // From UNKNOWN or STOP_TIME, waiting begins on the next item to start.
                case ENUM_RUNNIG_STATE.UNKNOWN:
                case ENUM_RUNNIG_STATE.STOP_TIME:
                    m_state = ENUM_RUNNIG_STATE.WAIT_START;
                    CurrentStrategyIndex = nextIndex;
                    break;
                case ENUM_RUNNIG_STATE.WAIT_START:
                    // Advances only when the running window belongs to the item being waited on.
                    if (runningIndex == CurrentStrategyIndex)
                        m_state = ENUM_RUNNIG_STATE.START_TIME;
                    break;
                case ENUM_RUNNIG_STATE.START_TIME:
                    // START_TIME is returned for one call only, so callers can act on it once.
                    m_state = ENUM_RUNNIG_STATE.WAIT_STOP;
                    break;
                case ENUM_RUNNIG_STATE.WAIT_STOP:
                    // Stop is reported once no item's window is running at all, not only the
                    // selected one's.
                    if (runningIndex == -1)
                        m_state = ENUM_RUNNIG_STATE.STOP_TIME;
                    break;
            }

            return m_state;
        }

        private int TimeSpanToSeconds(TimeSpan timeSpan)
        {
            // Uses only the hour, minute and second parts, so days and milliseconds drop out: 1
            // day 02:00 gives 7200.
            return (((timeSpan.Hours * 60) + timeSpan.Minutes) * 60) + timeSpan.Seconds;
        }

        public static string GetDefaultDirectory()
        {
            // The setting is treated as a path; its containing directory is created if needed and
            // returned as a full path.
            FileInfo fi = new FileInfo(CAppSettings.ScheduledFolder);
            fi.Directory.Create();
            return fi.DirectoryName;
        }

        public static string GetDefaultName()
        {
            string dir = GetDefaultDirectory();
            int index = 0;
            // Tries schedule1, schedule2 and so on, returning the first name, without extension,
            // whose .sch file does not exist; null comes back only if the counter wraps past
            // int.MaxValue.
            while ((++index) > 0)
            {
                string name = string.Format("{0}{1}", DEFAULT_NAME, index);
                if (!File.Exists(System.IO.Path.Combine(dir, name + DEFAULT_EXT )))
                    return name;
            }
            return null;
        }

        public bool Load(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);
            StreamReader sr = null;
            object obj;
            XmlSerializer xs = new XmlSerializer(typeof(ScheduledStrategy[]));
            try
            {
                sr = new StreamReader(fi.FullName);
                obj = xs.Deserialize(sr);
                sr.Close();
                // Any exception, including a file that reads back as null, lands in the catch,
                // which empties the list and clears FileName.
                m_innerCollection = new List<ScheduledStrategy>(obj as ScheduledStrategy[]);
                FileName = fileName;
            }
            catch
            {
                if (sr != null)
                    sr.Close();
                m_innerCollection = new List<ScheduledStrategy>();
                FileName = null;
                return false;
            }
            return true;
        }

        public bool Save(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);
            try
            {
                StreamWriter sw = new StreamWriter(fi.FullName);
                XmlSerializer xs = new XmlSerializer(typeof(ScheduledStrategy[]));
                ScheduledStrategy[] ss = this.m_innerCollection.ToArray();
                xs.Serialize(sw, ss);
                sw.Close();
                // FileName changes only after a successful write; on failure it keeps its old
                // value.
                FileName = fileName;
            }
            catch
            {
                return false;
            }
            return true;
        }

        #region ICollection<ScheduledStrategy> Members

        public int Count
        {
            get { return m_innerCollection.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public ScheduledStrategy this[int index]
        {
            get
            {
                return m_innerCollection[index];
            }
            set
            {
                m_innerCollection[index] = value;
            }
        }

        public void Add(ScheduledStrategy item)
        {
            // An item equal to one already present is skipped without error.
            if (!m_innerCollection.Contains(item))
                m_innerCollection.Add(item);
        }

        public void Clear()
        {
            m_innerCollection.Clear();
        }

        public bool Contains(ScheduledStrategy item)
        {
            bool contains = false;
            foreach (ScheduledStrategy ss in m_innerCollection)
            {
                if(ss.Equals(item))
                    contains = true;
            }
            return contains;
        }

        public void CopyTo(ScheduledStrategy[] array, int arrayIndex)
        {
            // Copies nothing, and throws nothing, when the array is null, the index is negative or
            // there is too little room after it.
            if (array != null && (arrayIndex >= 0 && m_innerCollection.Count <= (array.Length - arrayIndex)))
            {
                for (int i = 0; i < m_innerCollection.Count; i++)
                    array[i + arrayIndex] = m_innerCollection[i];
            }
        }

        public bool Remove(ScheduledStrategy item)
        {
            for (int i = 0; i < m_innerCollection.Count; i++)
            {
                // Only the first equal item is removed.
                if (m_innerCollection[i].Equals(item))
                {
                    m_innerCollection.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region IEnumerable<ScheduledStrategy> Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_innerCollection.GetEnumerator();
        }

        IEnumerator<ScheduledStrategy> IEnumerable<ScheduledStrategy>.GetEnumerator()
        {
            return m_innerCollection.GetEnumerator();
        }

        #endregion
    }
}
