/*
 * Records strategy run statistics and keeps them in an XML file in the application data folder. A
 * CStrategyStats is seeded with the starting margin, floating P/L, risk, reward and balance, then
 * fed periodic samples through Update. While the run is active, the average fields hold running
 * sums. Finish takes a last sample, turns the sums into averages and works out the return on
 * investment. CStrategyStatsCollection loads the stored array, assigns the next ID, appends the
 * new record and writes the whole array back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ClassLib.Core;

namespace ClassLib.Trading
{
    public class CStrategyStatsCollection
    {
        /// <summary>
        /// The file lives in CAppSettings.AppDataFolder. Load and Save both rebuild the full path
        /// from it.
        /// </summary>
        protected const string cnstFileName = "StrategyStats.xml";

        protected List<CStrategyStats> m_listStrategyStats;

        public CStrategyStatsCollection()
        {
            m_listStrategyStats = null;
        }

        public CStrategyStats[] Get()
        {
            return (m_listStrategyStats != null) ? m_listStrategyStats.ToArray() : null;
        }

        /// <summary>
        /// Always reloads before appending, so the record is added to what is on disk rather than
        /// to a list held in memory that may be out of date.
        /// </summary>
        public bool Add(CStrategyStats strategyStats)
        {
            // A file that exists but cannot be read is left untouched and the add fails; a missing
            // file just starts an empty list.
            if (!this.Load() && File.Exists(CAppSettings.AppDataFolder + cnstFileName))
                return false;       // keep the recordings that could not be read

            if (m_listStrategyStats == null)
            {
                m_listStrategyStats = new List<CStrategyStats>();
            }

            // The ID is one more than the last record's ID, not the largest: with IDs 0, 1 and 7
            // stored, the new record gets 8. An empty list starts at 0.
            strategyStats.ID = (m_listStrategyStats.Count > 0) ? (m_listStrategyStats[m_listStrategyStats.Count - 1].ID + 1) : 0;

            m_listStrategyStats.Add(strategyStats);

            return this.Save();
        }

        /// <summary>
        /// Works only on a list already filled by Load or Add; otherwise it returns false without
        /// reading the file. The first record with a matching ID is removed and the file is
        /// rewritten.
        /// </summary>
        public bool Remove(int id)
        {
            if (m_listStrategyStats == null)
            {
                return false;
            }

            int count = m_listStrategyStats.Count;

            for (int i=0; i<count; i++)
            {
                if (id == m_listStrategyStats[i].ID)
                {
                    m_listStrategyStats.RemoveAt(i);
                    return Save();
                }
            }

            return false;
        }

        /// <summary>
        /// Any failure, including a missing file or bad XML, leaves the list null and returns
        /// false. Callers rely on that to tell "nothing loaded" from "loaded".
        /// </summary>
        public bool Load()
        {
            FileInfo fileInfo = new FileInfo(CAppSettings.AppDataFolder + cnstFileName);
            StreamReader streamReader = null;

            CStrategyStats[] arrStrategyStats;
            XmlSerializer myDeserializer = new XmlSerializer(typeof(CStrategyStats[]));

            try
            {
                // To read the file, create a StreamReader.
                streamReader = new StreamReader(fileInfo.FullName);

                // Call the Deserialize method and cast to the object type.
                object result = myDeserializer.Deserialize(streamReader);
                streamReader.Close();

                arrStrategyStats = result as CStrategyStats[];
                m_listStrategyStats = new List<CStrategyStats>(arrStrategyStats);
            }
            catch
            {
                if (streamReader != null)
                    streamReader.Close();
                m_listStrategyStats = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overwrites the whole file with the current list; any exception leads to a false return.
        /// </summary>
        protected bool Save()
        {
            FileInfo fileInfo = new FileInfo(CAppSettings.AppDataFolder + cnstFileName);
            StreamWriter streamWriter = null;

            try
            {
                // Create a new file, to write to it.
                streamWriter = new StreamWriter(fileInfo.FullName);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(CStrategyStats[]));
                xmlSerializer.Serialize(streamWriter, this.Get());
                streamWriter.Close();
            }
            catch
            {
                if (streamWriter != null)
                    streamWriter.Close();
                return false;
            }

            return true;
        }
    }

    [Serializable]
    public class CStrategyStats
    {
        public int ID;
        public string WorkspaceName;
        public string AccountID;

        public DateTime StartTimeUTC = DateTime.MinValue;
        public DateTime StopTimeUTC = DateTime.MinValue;

        public string[] ArrStrategyRules;
        public bool IsStrategyEnabled = true;

        public double MaxUsedMargin;
        public double MaxFloatingPL;
        public double MaxPipValue;
        public double CloseByPLMoreThan;
        public double CloseByPLessThan;


        public double ReturnOnInvestment;

        public double UsedMargin_start;
        public double UsedMargin_high;
        public DateTime UsedMargin_highTimestamp = DateTime.MinValue;
        public double UsedMargin_low;
        public DateTime UsedMargin_lowTimestamp = DateTime.MinValue;
        public double UsedMargin_average;
        public double UsedMargin_end;

        public double FloatingPL_start;
        public double FloatingPL_high;
        public DateTime FloatingPL_highTimestamp = DateTime.MinValue;
        public double FloatingPL_low;
        public DateTime FloatingPL_lowTimestamp = DateTime.MinValue;
        public double FloatingPL_average;
        public double FloatingPL_end;

        public double Risk_start;
        public double Risk_high;
        public DateTime Risk_highTimestamp = DateTime.MinValue;
        public double Risk_low;
        public DateTime Risk_lowTimestamp = DateTime.MinValue;
        public double Risk_average;
        public double Risk_end;

        public double Reward_start;
        public double Reward_high;
        public DateTime Reward_highTimestamp = DateTime.MinValue;
        public double Reward_low;
        public DateTime Reward_lowTimestamp = DateTime.MinValue;
        public double Reward_average;
        public double Reward_end;

        public double InitBalance;
        /// <summary>
        /// Net profit or loss per instrument in whole cents. It is null after the parameterless
        /// constructor, so UpdatePairProfitLoss needs an instance built by the seeding constructor
        /// or read back from XML.
        /// </summary>
        public SerializableDictionary<string, int> DicPairPLcents;
        public double Balance_end;
        public int NSFCount;

        /// <summary>
        /// These counters are protected, so XmlSerializer does not write them; a record read back
        /// from the file has all counts at zero.
        /// </summary>
        [NonSerialized]
        protected int m_count;
        [NonSerialized]
        protected int m_riskCount;
        [NonSerialized]
        protected int m_rewardCount;


        public CStrategyStats() {
            ID = 0;
            WorkspaceName = null;
            AccountID = null;

            StartTimeUTC = DateTime.MinValue;
            StopTimeUTC = DateTime.MinValue;

            ArrStrategyRules = null;
            IsStrategyEnabled = true;

            MaxUsedMargin = 0;
            MaxFloatingPL = 0;
            MaxPipValue = 0;
            CloseByPLMoreThan = 0;
            CloseByPLessThan = 0;


            ReturnOnInvestment = 0;

            UsedMargin_start = 0;
            UsedMargin_high = 0;
            UsedMargin_highTimestamp = DateTime.MinValue;
            UsedMargin_low = 0;
            UsedMargin_lowTimestamp = DateTime.MinValue;
            UsedMargin_average = 0;
            UsedMargin_end = 0;

            FloatingPL_start = 0;
            FloatingPL_high = 0;
            FloatingPL_highTimestamp = DateTime.MinValue;
            FloatingPL_low = 0;
            FloatingPL_lowTimestamp = DateTime.MinValue;
            FloatingPL_average = 0;
            FloatingPL_end = 0;

            Risk_start = 0;
            Risk_high = 0;
            Risk_highTimestamp = DateTime.MinValue;
            Risk_low = 0;
            Risk_lowTimestamp = DateTime.MinValue;
            Risk_average = 0;
            Risk_end = 0;

            Reward_start = 0;
            Reward_high = 0;
            Reward_highTimestamp = DateTime.MinValue;
            Reward_low = 0;
            Reward_lowTimestamp = DateTime.MinValue;
            Reward_average = 0;
            Reward_end = 0;

            InitBalance = 0;
            DicPairPLcents = null;
            Balance_end = 0;
            NSFCount = 0;

            m_count = 0;
            m_riskCount = 0;
            m_rewardCount = 0;
        }
        public CStrategyStats(string[] arrStrategyRules, bool isStrategyEnabled,
                              double maxUsedMargin,
                              double maxFloatingPL,
                              double maxPipValue,
                              double closeByPLMoreThan,
                              double closeByPLessThan,
                              double usedMargin,
                              double floatingPL,
                              double risk,
                              double reward,
                              double balance,
                              int nsfCounter) {
            // The start time also stamps the initial high and low values below.
            StartTimeUTC = DateTime.UtcNow;

            if(arrStrategyRules == null)
            {
                ArrStrategyRules = null;
            } else
            {
                ArrStrategyRules = new string[arrStrategyRules.Length];
                arrStrategyRules.CopyTo(ArrStrategyRules,0);
            }

            IsStrategyEnabled = isStrategyEnabled;
            MaxUsedMargin = maxUsedMargin;
            MaxFloatingPL = maxFloatingPL;
            MaxPipValue = maxPipValue;
            CloseByPLMoreThan = closeByPLMoreThan;
            CloseByPLessThan = closeByPLessThan;

            // Holds the starting balance until Finish replaces it with a percentage.
            ReturnOnInvestment = balance;

            UsedMargin_start = UsedMargin_high = UsedMargin_low = UsedMargin_average = usedMargin;
            UsedMargin_highTimestamp = UsedMargin_lowTimestamp = StartTimeUTC;

            FloatingPL_start = FloatingPL_high = FloatingPL_low = FloatingPL_average = floatingPL;
            FloatingPL_highTimestamp = FloatingPL_lowTimestamp = StartTimeUTC;
            // m_count is shared by used margin and floating P/L, which are always sampled
            // together; this seed counts the starting sample.
            m_count = 1;

            Risk_start = Risk_high = Risk_low = Risk_average = risk;
            Risk_highTimestamp = Risk_lowTimestamp = StartTimeUTC;
            // Risk and reward samples count only when non-zero, so a zero start leaves the count
            // at 0 and the first non-zero sample restarts the series.
            m_riskCount = (risk > 0) ? 1 : 0;

            Reward_start = Reward_high = Reward_low = Reward_average = reward;
            Reward_highTimestamp = Reward_lowTimestamp = StartTimeUTC;
            m_rewardCount = (reward > 0) ? 1 : 0;

            InitBalance = balance;
            Balance_end = balance;
            NSFCount = nsfCounter;

            DicPairPLcents = new SerializableDictionary<string, int>();
        }


        public void Update(double usedMargin, double floatingPL, double risk, double reward)
        {
            UpdateTheStat(usedMargin, true, ref UsedMargin_high, ref UsedMargin_highTimestamp, ref UsedMargin_low, ref UsedMargin_lowTimestamp, ref UsedMargin_average, ref m_count);
            // Both calls increment m_count through the shared reference, so the decrement keeps it
            // at one more per Update call.
            UpdateTheStat(floatingPL, true, ref FloatingPL_high, ref FloatingPL_highTimestamp, ref FloatingPL_low, ref FloatingPL_lowTimestamp, ref FloatingPL_average, ref m_count); m_count--;
            UpdateTheStat(risk, false, ref Risk_high, ref Risk_highTimestamp, ref Risk_low, ref Risk_lowTimestamp, ref Risk_average, ref m_riskCount);
            UpdateTheStat(reward, false, ref Reward_high, ref Reward_highTimestamp, ref Reward_low, ref Reward_lowTimestamp, ref Reward_average, ref m_rewardCount);
        }

        /// <summary>
        /// Adds current to a running sum in average and updates the high or low with a UTC
        /// timestamp. When any is false, zero values are ignored. The first non-zero value after an
        /// all-zero start resets the high, low and sum to that value with a count of 1.
        /// </summary>
        protected void UpdateTheStat(double current, bool any, ref double high, ref DateTime highTimestamp, ref double low, ref DateTime lowTimestamp, ref double average, ref int count)
        {
            if ( any || current != 0)
            {
                // A zero sum stands for "no valid samples yet" on the risk and reward series.
                if (any || average != 0)
                {
                    // A value is checked against the low only when it is not a new high.
                    if (current > high)
                    {
                        high = current;
                        highTimestamp = DateTime.UtcNow;
                    }
                    else if (current < low)
                    {
                        low = current;
                        lowTimestamp = DateTime.UtcNow;
                    }
                    average += current;
                    count++;
                } else
                {
                    high = low = average = current;
                    highTimestamp = lowTimestamp = DateTime.UtcNow;
                    count = 1;
                }
            }
        }
        /// <summary>
        /// Amounts are stored as rounded cents and added up per instrument: 12.34 followed by -2.00
        /// gives 1034.
        /// </summary>
        public void UpdatePairProfitLoss(string instrument, double pl)
        {
            if (!DicPairPLcents.ContainsKey(instrument))
            {
                DicPairPLcents.Add(instrument, (int)Math.Round(100 * pl));
            }
            else
            {
                DicPairPLcents[instrument] += (int)Math.Round(100 * pl);
            }
        }

        /// <summary>
        /// Finish adds a final sample through Update before averaging, so the end values count
        /// toward the averages. It should be called once, because it divides the sums in place.
        /// </summary>
        public void Finish(double usedMargin, double floatingPL, double risk, double reward, double balance, int nsfCounter)
        {
            Update(usedMargin, floatingPL, risk, reward);
            Balance_end = balance;
            // NSFCount held the counter at start; this turns it into the number added during the
            // run, never below 0. A start of 3 and an end of 5 give 2.
            NSFCount = Math.Max(0, nsfCounter - NSFCount);
            UsedMargin_end = usedMargin;
            FloatingPL_end = floatingPL;
            Risk_end = risk;
            Reward_end = reward;

            // Divides the running sums by their sample counts. A series with no samples keeps its
            // sum, which stays 0 for risk and reward.
            if (m_count > 0)
            {
                UsedMargin_average /= m_count;
                FloatingPL_average /= m_count;
            }
            if (m_riskCount > 0)
            {
                Risk_average /= m_riskCount;
            }
            if (m_rewardCount > 0)
            {
                Reward_average /= m_rewardCount;
            }

            // A percentage change from the initial balance: 1000 to 1100 gives 10. A non-positive
            // initial balance gives 0.
            ReturnOnInvestment = (InitBalance > 0) ? 100 * (balance / InitBalance - 1.0 ) : 0;
            StopTimeUTC = DateTime.UtcNow;
        }
    }
}
