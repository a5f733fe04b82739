/*
 * Keeps, on top of the alert cells held by the base class, a separate list of the cell codes whose
 * alert blinks. SetAlert first updates the base alert and then adds the cell to the blink list,
 * removes it, or leaves it as it is. The copy constructor copies the blink list, so the two
 * objects do not share it.
 */
using System.Collections.Generic;
using ClassLib.Core;

namespace ClassLib.Trading
{
    /// <summary>
    /// Alerted cells of one DMM row. A triggered alert blinks until it is acknowledged.
    /// </summary>
    public class CRowAlerts : CStrategyAlerts
    {
        /// <summary>
        /// Cell codes that are blinking. A code appears at most once, because SetAlert checks
        /// Contains before it adds one.
        /// </summary>
        protected List<int> m_listBlinkAlerts;

        #region constructors

        public CRowAlerts()
        {
            m_listBlinkAlerts = new List<int>();
        }

        public CRowAlerts(CRowAlerts alerts)
            : base(alerts)
        {
            // A new list, so adding or removing blinking cells on the copy leaves the source
            // unchanged.
            m_listBlinkAlerts = new List<int>(alerts.m_listBlinkAlerts);
        }
        #endregion

        #region get set methods

        public int[] AllAlerts()
        {
            return AllAlertCells();
        }

        public int[] AllBlinkAlerts()
        {
            return m_listBlinkAlerts.ToArray();
        }

        public bool HasTriggeredAlert(int cellCode)
        {
            return m_listBlinkAlerts.Contains(cellCode);
        }

        // blinkAlert null leaves the blinking state as it is
        public void SetAlert(int cellCode, bool isAlert, bool? blinkAlert)
        {
            SetAlert(cellCode, isAlert);

            // The blink list changes apart from isAlert. For example, with cell 7 already
            // blinking, true adds nothing, false removes it, and null takes neither branch.
            if (blinkAlert == true && !m_listBlinkAlerts.Contains(cellCode))
                m_listBlinkAlerts.Add(cellCode);
            else if (blinkAlert == false)
                m_listBlinkAlerts.Remove(cellCode);
        }

        /// <summary>
        /// Clears only the blinking state; the base class keeps its alert cells.
        /// </summary>
        public void RemoveTriggeredAlerts()
        {
            m_listBlinkAlerts.Clear();
        }
        #endregion
    }
}
