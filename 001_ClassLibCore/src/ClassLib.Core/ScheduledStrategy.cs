using System;
using System.IO;
using System.Xml.Serialization;

namespace ClassLib.Core
{
    /// <summary>
    /// A strategy file run every day between a start and a stop time.
    /// </summary>
    public class ScheduledStrategy : IEquatable<ScheduledStrategy>
    {
        public string StrategyFileName { get; set; }

        /// <summary>
        /// Both TimeSpan properties are skipped by XmlSerializer. StartTime and StopTime carry
        /// their values into the file.
        /// </summary>
        [XmlIgnore]
        public TimeSpan StartTimeSpan { get; set; }

        [XmlIgnore]
        public TimeSpan StopTimeSpan { get; set; }

        // XmlSerializer cannot write a TimeSpan: it is kept as "hh:mm:ss"
        [XmlElement("StartTime")]
        public string StartTime
        {
            // Gives "d.hh:mm:ss" for spans of a day or more, and Parse reads both forms. A
            // malformed string makes Parse throw, which fails the whole schedule Load.
            get { return StartTimeSpan.ToString(); }
            set { StartTimeSpan = TimeSpan.Parse(value); }
        }

        [XmlElement("StopTime")]
        public string StopTime
        {
            get { return StopTimeSpan.ToString(); }
            set { StopTimeSpan = TimeSpan.Parse(value); }
        }

        [XmlIgnore]
        public string StrategyName
        {
            // Without folder and extension: "C:\s\trend.str" gives "trend".
            get { return string.IsNullOrEmpty(StrategyFileName) ? string.Empty : Path.GetFileNameWithoutExtension(StrategyFileName); }
        }

        public ScheduledStrategy()
        {
        }

        public ScheduledStrategy(string strategyFileName, TimeSpan startTimeSpan, TimeSpan stopTimeSpan)
        {
            StrategyFileName = strategyFileName;
            StartTimeSpan = startTimeSpan;
            StopTimeSpan = stopTimeSpan;
        }

        public bool Equals(ScheduledStrategy other)
        {
            // All three must match. The same file at different times counts as a different entry,
            // and Add accepts both.
            return other != null && StrategyFileName == other.StrategyFileName &&
                   StartTimeSpan == other.StartTimeSpan && StopTimeSpan == other.StopTimeSpan;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ScheduledStrategy);
        }

        public override int GetHashCode()
        {
            // Equal items hash alike, as Equals requires. Because XOR is symmetric, swapped start
            // and stop times collide but still compare unequal.
            return (StrategyFileName ?? string.Empty).GetHashCode() ^ StartTimeSpan.GetHashCode() ^ StopTimeSpan.GetHashCode();
        }
    }
}
