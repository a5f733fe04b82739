/*
 * Keeps a process-wide queue of rule executions to retry, plus a collection that nets open trades
 * into one position per symbol. Callers queue work with Add, and Exists lets them see whether a
 * symbol already has a task. Each call to Run handles at most one task whose delay has passed. Run
 * checks the spread limit first, then executes the rule or opens a timed order. A task is dropped
 * when it succeeds or after five failures; otherwise it is rescheduled ten seconds later.
 * CPosCollection.Update rebuilds its positions from a trade collection each time it is called.
 */
using System;
using System.Collections.Generic;
using ClassLib.Core;
using static ClassLib.MT4Bridge.MQLFunctions;

namespace ClassLib.Trading {
    public class CPendingTasks {
        /// <summary>
        /// One queued retry: the strategy limits in force when the task was queued, the row data, a
        /// private copy of the rule, the time it may next run and how many attempts have failed.
        /// </summary>
        private class CTask {
            public double MaximalSpread;
            public double MaxPipValue;
            public DMMRowContent Content;
            public CRule Rule;

            public DateTime NextRunTime;
            public int RepeatedAmount; // max 5
            public CTask(double maximalSpread, double maxPipValue, DMMRowContent content, CRule rule) {
                MaximalSpread = maximalSpread;
                MaxPipValue = maxPipValue;
                Content = content;
                // Copying the rule means later changes to the caller's rule do not affect the
                // queued task.
                Rule = new CRule(rule);
                // A new task waits one full delay before its first attempt.
                NextRunTime = DateTime.Now.AddSeconds(REPEATING_DELAY_SECS);
                RepeatedAmount = 0;
            }
        }

        /// <summary>
        /// Seconds to wait between attempts, and the number of failed attempts after which a task
        /// is discarded.
        /// </summary>
        private const int REPEATING_DELAY_SECS = 10;
        private const int REPEATING_AMOUNT = 5;

        /// <summary>
        /// The task list and executor are static, so all instances and callers share one queue, and
        /// access goes through m_lock.
        /// </summary>
        private static List<CTask> m_listTasks = new List<CTask>();
        private static CExecutor m_executor = new CExecutor();
        private static readonly object m_lock = new object();
        public CPendingTasks() {

        }

        /// <summary>
        /// Matches on the row's pair with a case-sensitive string comparison.
        /// </summary>
        public static bool Exists(string symbol) {
            lock (m_lock)
                return m_listTasks.Exists(x => { return symbol.Equals(x.Content.Pair); } );
        }

        public static void Add(double strategyMaximalSpread, double strategyMaxPipValue,
            DMMRowContent content, CRule rule) {

            lock (m_lock)
                m_listTasks.Add(new CTask(strategyMaximalSpread, strategyMaxPipValue, content, rule));
        }

        // runs the first pending task whose timer has expired
        public static bool Run(out string message) {
            // Stays null when no task is due, which makes Run return false.
            message = null;

            if (m_listTasks.Count == 0) {
                return false;
            }

            lock (m_lock) {
                // Walks from the end of the list so that RemoveAt(i) leaves the indexes still to
                // be visited unchanged; the break after the first due task ends the loop anyway.
                for (int i = m_listTasks.Count - 1; i >= 0; i--) {
                    // Tasks whose delay has not yet passed are skipped without counting as an
                    // attempt.
                    if (DateTime.Now < m_listTasks[i].NextRunTime) {
                        continue;
                    }

                    double strategyMaximalSpread = m_listTasks[i].MaximalSpread;
                    double strategyMaxPipValue = m_listTasks[i].MaxPipValue;
                    DMMRowContent content = m_listTasks[i].Content;
                    CRule rule = m_listTasks[i].Rule;

                    // The spread limit is checked first; if it fails, the rule is not executed and
                    // the attempt counts as a failure.
                    bool executedSuccesfull = m_executor.CheckSpreadRestrictions(strategyMaximalSpread, content, rule, out message);
                    if (executedSuccesfull) {
                        if (ENUM_RULE_TYPE.NewTimedOrder != rule.Type) {
                            executedSuccesfull = m_executor.ExecuteRule(strategyMaxPipValue, rule, content, out message);
                        } else {
                            // For a timed order, the sign of the rule value gives the direction
                            // and its magnitude gives the size: a value of -0.3 opens a 0.3-lot
                            // sell and 0.5 opens a 0.5-lot buy.
                            int op = rule.Value > 0 ? OP_BUY : OP_SELL;
                            double lots = Math.Abs(rule.Value);
                            try {
                                // Success means OpenTrade returned a valid trade. An exception is
                                // turned into a failure message instead of being passed on.
                                executedSuccesfull = (CTrade.OpenTrade(content.Pair, op, lots, 0, 0).IsValid);
                                message = String.Format("{0} executed", rule.TypeToString());
                            } catch (Exception e) {
                                message = String.Format("{0} failed: {1}", rule.TypeToString(), e.Message);
                                executedSuccesfull = false;
                            }

                        }
                    }

                    // A successful task is taken out of the queue. The bounds check keeps RemoveAt
                    // within the list.
                    if (executedSuccesfull) {
                        if (i < m_listTasks.Count) {
                            m_listTasks[i].Rule = null;
                            m_listTasks[i] = null;
                            m_listTasks.RemoveAt(i);
                        }
                        if (message != null) {
                            message = String.Format("Retrying {0}", message);
                        }
                        break;
                    } else {
                        // If the executor gave no message, one is built from the pair and the rule
                        // text.
                        message = message == null
                            ? String.Format("Retrying {0}, {1} {2}.", content.Pair, rule.ToString(content.CellSize), (executedSuccesfull ? "executed" : "failed"))
                            : String.Format("Retrying {0}", message);
                        if (i < m_listTasks.Count) {
                            m_listTasks[i].RepeatedAmount++;
                            // On the fifth failed attempt the task is discarded; before that, it
                            // waits another delay. For example, failures at 10 s, 20 s, 30 s, 40 s
                            // and 50 s after queuing end the task.
                            if (m_listTasks[i].RepeatedAmount >= REPEATING_AMOUNT) {
                                m_listTasks[i].Rule = null;
                                m_listTasks[i] = null;
                                m_listTasks.RemoveAt(i);
                            } else {
                                m_listTasks[i].NextRunTime = DateTime.Now.AddSeconds(REPEATING_DELAY_SECS);
                            }
                        }
                        break;
                    }
                }
            }

            // True whenever a due task was attempted, whether it succeeded or failed, because both
            // paths set a message.
            return (message != null);
        }
    }

    /// <summary>
    /// A list of positions kept to at most one entry per symbol by Update, which nets each symbol's
    /// trades through CPosition.Concatenate.
    /// </summary>
    public class CPosCollection : ICollection<CPosition>
    {
        private List<CPosition> m_innerCollection;

        public CPosCollection()
        {
            m_innerCollection = new List<CPosition>();
        }
        /// <summary>
        /// All positions are reset, which clears their tickets. Trades are then merged into them by
        /// symbol, and positions still without tickets are removed. The result is that symbols with
        /// no trades in tradeColl disappear, and existing entries are rebuilt from scratch.
        /// </summary>
        public void Update(CTradeCollection tradeColl)
        {
            foreach(CPosition elem in m_innerCollection)
            {
                 elem.Reset();
            }
            for (int i = 0; i < tradeColl.Count; i++)
            {
                // Symbols are matched case-insensitively, so "eurusd" and "EURUSD" trades merge
                // into one position.
                int index = IndexOfSymbol(tradeColl[i].Symbol);
                if(-1 == index)
                {
                    // A trade for an unseen symbol starts a new position; a reset position takes
                    // the trade's values directly because its ticket list is empty.
                    m_innerCollection.Add(new CPosition(tradeColl[i]));
                } else
                {
                    m_innerCollection[index].Concatenate(tradeColl[i]);
                }
            }

            // Iterates backwards so that removals do not shift entries still to be checked.
            for (int i = m_innerCollection.Count - 1; i >= 0; i--)
            {
                if(m_innerCollection[i].IsFlat)
                {
                    m_innerCollection.RemoveAt(i);
                }
            }

        }

        protected int IndexOfSymbol(string symbol)
        {
            for(int i = 0; i < m_innerCollection.Count; i++)
            {
                if (0 == string.Compare(symbol, m_innerCollection[i].Symbol, true))
                {
                    return i;
                }
            }
            return -1;
        }

        // implement ICollection
        public int Count => m_innerCollection.Count;
        public bool IsReadOnly
        {
            get {
                return false;
            }
        }

        public CPosition this[int index]
        {
            get { return m_innerCollection[index]; }
            set { m_innerCollection[index] = value; }
        }
        /// <summary>
        /// Duplicates, as judged by CPosition.Equals, are silently ignored.
        /// </summary>
        public void Add(CPosition item)
        {
            if (!m_innerCollection.Contains(item))
            {
                m_innerCollection.Add(item);
            }
        }


        public void Clear()
        {
            m_innerCollection.Clear();
        }


        /// <summary>
        /// Scans the whole list even after a match has been found; the result is the same.
        /// </summary>
        public bool Contains(CPosition item)
        {
            bool result = false;

            foreach (CPosition element in m_innerCollection)
            {
                if (element.Equals(item))
                {
                    result = true;
                }
            }
            return result;
        }


        public void CopyTo(CPosition[] array, int arrayIndex)
        {
            // If the array is null, the index is negative or there is not enough room, nothing is
            // copied and no exception is raised.
            if (null == array || arrayIndex < 0 || m_innerCollection.Count > array.Length - arrayIndex)
            {
                return;
            }

            for(int i=0; i< m_innerCollection.Count; i++ )
            {
                array[i + arrayIndex] = m_innerCollection[i];
            }

            return;
        }


        /// <summary>
        /// Only the first matching entry is removed.
        /// </summary>
        public bool Remove(CPosition item)
        {
            for (int i = 0; i < m_innerCollection.Count; i++)
            {
                if (m_innerCollection[i].Equals(item))
                {
                    m_innerCollection.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_innerCollection.GetEnumerator();
        }

        System.Collections.Generic.IEnumerator<CPosition> System.Collections.Generic.IEnumerable<CPosition>.GetEnumerator()
        {
            return m_innerCollection.GetEnumerator();
        }

    }
}
