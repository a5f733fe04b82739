/*
 * Holds one strategy's alert settings: a list of cell numbers that should raise an alert, a single
 * point alert value, and the alert box parameters. The copy constructor and Init build new lists
 * and new CAlertBoxParams objects instead of sharing the source's, and a null box parameter yields
 * a default one.
 */
using System;
using System.Collections.Generic;

namespace ClassLib.Core
{
    public class CStrategyAlerts
    {
        #region public properties

        protected List<int> m_listCellAlerts;
        protected double m_pointAlert;
        public CAlertBoxParams AlertBoxParams { get; set; }
        
        public double PointAlert
        {
            get { return m_pointAlert; }
            set { m_pointAlert = value; }
        }
        #endregion

        #region constructors

        public CStrategyAlerts()
        {
            AlertBoxParams = new CAlertBoxParams();
            m_listCellAlerts = new List<int>();
            m_pointAlert = 0.0;
        }

        public CStrategyAlerts(CStrategyAlerts alerts)
        {
            AlertBoxParams = new CAlertBoxParams(alerts.AlertBoxParams);
            // A separate list, so later changes to either object's cells leave the other
            // unchanged.
            m_listCellAlerts = new List<int>(alerts.m_listCellAlerts);
            m_pointAlert = alerts.m_pointAlert;
        }

        public CStrategyAlerts(int[] arrAlerts, double pointAlert, CAlertBoxParams boxParams)
        {
            AlertBoxParams = (boxParams == null ) ? new CAlertBoxParams(): new CAlertBoxParams(boxParams);
            m_listCellAlerts = (arrAlerts == null) ? new List<int>() : new List<int>(arrAlerts); 
            m_pointAlert = pointAlert;
        }

        ~CStrategyAlerts()
        {
            if (m_listCellAlerts != null)
            {
                m_listCellAlerts.Clear();
                m_listCellAlerts = null;
            }
        }
        #endregion

        #region initialization methods

        /// <summary>
        /// Replaces the cells rather than merging them; when boxParams is omitted the box settings
        /// go back to defaults.
        /// </summary>
        public void Init(int[] arrCellAlerts, double pointAlert, CAlertBoxParams boxParams = null)
        {
            m_listCellAlerts.Clear();
            if(arrCellAlerts != null && arrCellAlerts.Length != 0)
                m_listCellAlerts.AddRange(arrCellAlerts);
            
            m_pointAlert = pointAlert;

            AlertBoxParams = (boxParams == null ) ? new CAlertBoxParams(): new CAlertBoxParams(boxParams);
        }
        #endregion

        #region get set methods

        /// <summary>
        /// Returns a copy of the cells, or an empty array when the list is null.
        /// </summary>
        public int[] AllAlertCells()
        {
            if (m_listCellAlerts != null)
                return m_listCellAlerts.ToArray();
            return new int[0];
        }

        public bool GetAlert(int brick)
        {
            return (m_listCellAlerts.Contains(brick));
        }

        /// <summary>
        /// Adds the cell when turning on and removes it when turning off; a cell already in the
        /// requested state is left alone, so this path never adds a duplicate.
        /// </summary>
        public void SetAlert(int cell, bool alert)
        {
            bool result = m_listCellAlerts.Contains(cell);

            if (result && !alert)
                m_listCellAlerts.Remove(cell);
            else if (!result & alert)
                m_listCellAlerts.Add(cell);
        }
        #endregion
    }
}
