/*
 * Keeps an in-memory list of CTrade objects that mirrors the account's open trades through
 * CTrade's static bridge helpers. GetActiveTrades rebuilds the list from scratch. Update applies
 * only the tickets the bridge reports as changed: known trades are refreshed and, once closed,
 * raised through OnTradeClosed and dropped, while unknown open trades are added and raised through
 * OnNewTrade. GetPosCollection folds the trades into one netted entry per symbol. The ICollection
 * members match items with CTrade.Equals and treat out-of-range indexes as null or no-ops instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClassLib.Trading
{
    public class CTradeCollection : ICollection<CTrade>
    {
        public delegate void OnNewTradeEventHandler(CTrade trade);
        public delegate void OnTradeClosedEventHandler(CTrade trade);

        public event OnNewTradeEventHandler OnNewTrade;
        public event OnTradeClosedEventHandler OnTradeClosed;
        
        List<CTrade> m_innerCollection;

        string m_lastError { get; set; }
        public string GetLastError()
        {
            return m_lastError;
        }
        private void ResetLastError()
        {
            m_lastError = String.Empty;
        }


        /// <summary>
        /// Counts distinct Symbol strings with default string equality, so symbols differing only
        /// in case count separately, unlike the case-insensitive IndexOf(string).
        /// </summary>
        public int TotalPositions
        {
            get 
            { 
                return 
                    m_innerCollection != null ? 
                    m_innerCollection.Select(trade => trade.Symbol).Distinct().Count() : 0;
            }
        }

        public CTradeCollection()
        {
            m_innerCollection = new List<CTrade>();
        }

        /// <summary>
        /// Copies the list but not the trades, so both collections share the same CTrade objects;
        /// event handlers are not copied.
        /// </summary>
        public CTradeCollection(CTradeCollection tradeCollection)
        {
            m_innerCollection = new List<CTrade>(tradeCollection.m_innerCollection);
        }

        /// <summary>
        /// Retrieve all active trade tickets and add them to the collection.
        /// </summary>
        /// <returns>Returns number of trades added. If a trade ticket is not valid, then it's not added to the collection.</returns>
        public int GetActiveTrades()
        {
            ResetLastError();
            // The list is cleared before the bridge call, so a failed fetch leaves the collection
            // empty.
            m_innerCollection.Clear();

            int[] arrTickets = null;
            int qty = CTrade.ActiveTradeTickets(ref arrTickets);
            // Returns qty here, which is 0 on failure. Otherwise the returned count can be smaller
            // than qty, because tickets that fail to load are skipped.
            if(arrTickets == null || qty == 0) return qty;

            lock(new object())
            {
                for(int i=0; i < qty; i++)
                {
                    
                    CTrade trade = new CTrade(arrTickets[i]);
                    if (trade.IsValid)
                        m_innerCollection.Add(trade);
                }
            }

            return m_innerCollection.Count;
        }
        /// <summary>
        /// Returns false when the bridge reports no changed tickets or fails, and true otherwise.
        /// OnTradeClosed fires before the trade is removed, so handlers still see it in the
        /// collection in its final state.
        /// </summary>
        public bool   Update()
        {
            ResetLastError();

            int[] arrTickets = null;
            int qty = CTrade.ChangedTradeTickets(ref arrTickets);
            if (qty == 0 || arrTickets == null) return false;

            bool tradeClosed = false;
            foreach (int ticket in arrTickets)
            {
                int index = IndexOf(ticket);
                if (index >= 0)
                {
                    m_innerCollection[index].Update();
                    // A close time later than the open time is the test for a closed trade, here
                    // and in CTrade.ToString.
                    if (m_innerCollection[index].CloseTime > m_innerCollection[index].OpenTime)
                    {
                        if (OnTradeClosed != null)
                            OnTradeClosed(m_innerCollection[index]);
                        
                        m_innerCollection.RemoveAt(index);
                        tradeClosed = true;
                    }
                }
                else
                {
                    CTrade trade = new CTrade(ticket);
                    // Changed tickets not yet in the list are added only when they load and are
                    // still open; closed ones never enter the list and raise no event.
                    if (trade.IsValid && trade.CloseTime <= trade.OpenTime)
                    {
                        m_innerCollection.Add(trade);
                        if (OnNewTrade != null)
                            OnNewTrade(trade);
                    } 
                }
            }
            
            Array.Resize<int>(ref arrTickets, 0);

            // After any close the list is rebuilt with fresh CTrade objects. References held from
            // earlier, including those passed to OnNewTrade in this call, are then no longer the
            // collection's members.
            if(tradeClosed) GetActiveTrades(); // just reinit collection with active trades if some trades were closed

            return true;
        }


        public CTradeCollection GetPosCollection()      // returns a collection with position trade (one position on a symbol)
        {
            // Each symbol's first trade is copied rather than shared, so the merging below never
            // alters this collection's trades.
            CTradeCollection col = new CTradeCollection();
            for (int i = 0; i < m_innerCollection.Count; i++)
            {
                int index = col.IndexOf(m_innerCollection[i].Symbol);
                if(-1 == index) col.m_innerCollection.Add(new CTrade(m_innerCollection[i]));
                else
                {
                    // Lot-weighted open price, computed before the netting below and with both
                    // sizes positive whatever their direction. Example: 1.0 lot at 1.1000 and 0.5
                    // at 1.1030 give (1.1000 + 0.5515) / 1.5 = 1.1010.
                    col[index].OpenPrice   = (col[index].OpenPrice * col[index].Lots + 
                                              m_innerCollection[i].OpenPrice * m_innerCollection[i].Lots)/
                                                (col[index].Lots + m_innerCollection[i].Lots);
                    // Netting as in CTrade.GetPosition: a 1.0 buy merged with a 0.5 sell leaves a
                    // 0.5-lot buy, and a zero net becomes a buy of 0 lots.
                    double lots            = col[index].Type == CTrade.OP_BUY ? col[index].Lots : -col[index].Lots;
                    lots += m_innerCollection[i].Type == CTrade.OP_BUY ? m_innerCollection[i].Lots : -m_innerCollection[i].Lots;
                    col[index].Type        = lots >= 0 ? CTrade.OP_BUY : CTrade.OP_SELL;
                    col[index].Lots        = Math.Abs(lots);
                    col[index].Profit     += m_innerCollection[i].Profit;
                    col[index].Swap       += m_innerCollection[i].Swap;
                    col[index].Commission += m_innerCollection[i].Commission;
                    col[index].ProfitPips += m_innerCollection[i].ProfitPips;
                }
            }
            return col;
        }



        public int IndexOf(int ticket)
        {
            return m_innerCollection.FindIndex(x => { return x.Ticket == ticket; });
        }

        public int IndexOf(string symbol)
        {
            // Case-insensitive match that returns the first trade on the symbol, or -1.
            return m_innerCollection.FindIndex(x => { return String.Compare(symbol, x.Symbol, true) == 0; });
        }

        /// <inheritdoc />
        public int Count 
        {
            get { return m_innerCollection.Count; }
        }
        
        /// <inheritdoc />
        public bool IsReadOnly  
        { 
            get { return false;} 
        }

        /// <inheritdoc />
        public CTrade this[int index]
        {
            get 
            { 
                // Out-of-range reads return null and out-of-range writes are ignored, rather than
                // throwing.
                if(0 > index || index >= m_innerCollection.Count) return null;
                return m_innerCollection[index]; 
            }
            set 
            { 
                if(0 <= index && index < m_innerCollection.Count) m_innerCollection[index] = value;
            }
        }

        /// <inheritdoc />
        public CTrade this[string pair]
        {
            get 
            { 
                // Case-insensitive lookup of the first trade on the symbol; an unknown symbol
                // reads as null, and writes to it are ignored.
                int index = IndexOf(pair);
                if(index < 0) return null;
                return m_innerCollection[index]; 
            }
            set 
            { 
                int index = IndexOf(pair);
                if(index >= 0) m_innerCollection[index] = value;
            }
        }

        /// <inheritdoc />
        public void Add(CTrade item)
        {
            // Duplicates by CTrade.Equals are skipped silently.
            if (!m_innerCollection.Contains(item))
            {
                m_innerCollection.Add(item);
            }
        }

        /// <inheritdoc />
        public void Clear()
        {
            m_innerCollection.Clear();
        }

        /// <inheritdoc />
        public bool Contains(CTrade item)
        {
            bool contains = false;
            foreach (CTrade trade in m_innerCollection)
            {
                if (trade.Equals(item))
                {
                    contains = true;
                }
            }
            return contains;
        }

        /// <inheritdoc />
        public void  CopyTo(CTrade[] array, int arrayIndex)
        {
            // Does nothing, without an exception, when the array is null, the index is negative or
            // the room is too small.
            if (array != null && arrayIndex >= 0 && m_innerCollection.Count <= (array.Length - arrayIndex))
            {
                for (int i = 0; i < m_innerCollection.Count; i++)
                {
                    array[i + arrayIndex] = m_innerCollection[i];
                }
            }
        }

        /// <inheritdoc />
        public bool Remove(CTrade item)
        {
            for (int i = 0; i < m_innerCollection.Count; i++)
            {
                // Removes only the first equal trade.
                if (m_innerCollection[i].Equals(item))
                {
                    m_innerCollection.RemoveAt(i);
                    return true;
                    
                }
            }
            return false;
        }

        /// <remarks>
        /// Parameter 'index' is <b>zero-based</b>, so a 0 corresponds to the first element in the collection.
        /// </remarks>
        /// <inheritdoc />
        public void RemoveAt(int index)
        {
            if(0 <= index && index < Count) m_innerCollection.RemoveAt(index);
        }

        /// <inheritdoc />
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_innerCollection.GetEnumerator();
        }
    
        /// <inheritdoc />
        IEnumerator<CTrade> IEnumerable<CTrade>.GetEnumerator()
        {
            return m_innerCollection.GetEnumerator();
        }
    }
}
