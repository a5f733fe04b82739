/*
 * Holds the public settings and display state of the gauge control; the drawing and alert logic is
 * in the other part of the class. Setting Value stores it, redraws the arc through UpdateValue,
 * then sets IsValuePositive. IsValuePositive picks the value and name brushes from the four colour
 * fields and applies them to the value label, the arc stroke and the name label, using white
 * labels while the value is zero. The value label shows two decimals below magnitude 10 and one
 * decimal otherwise. PL colours the name label on its own, so whichever of PL or Value is set last
 * decides that colour.
 */
#region IMPORTS

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using ClassLib.Core;
using System.Collections.Generic;

#endregion IMPORTS

namespace ControlLib
{
    /// <summary>
	/// Gauge control.
	/// </summary>
	/// <remarks>
    ///     This is a partial class, see the logics of the control in DMM_GaugeLogic.cs file.
	/// 
	/// 	The arc that represents the value is formed as part of an ellipse:
	/// 	<img src="Gauge.png" alt="Shape of the elliptic arc (Guage)" />
    ///     <para>See http://msdn.microsoft.com/en-us/library/hh670347(v=vs.110).aspx </para>   
	/// </remarks>
	public partial class GaugeControl : UserControl
    {
        #region MEMBERS

        public  double   MinValue
        { get { return _minValue; }
          set { _minValue = value; } }

        public  double   MaxValue
        { get { return _maxValue; }
          set { _maxValue = value; } }

        public  string  GaugeName
        {
            // Calls ToString on the label content directly, so the content must be set before this
            // is read.
            get { return nameLBL.Content.ToString(); }
            set { nameLBL.Content = value; }
        }

        public  eGaugeStyle   ViewStyle   = eGaugeStyle.Default;

        /// <summary>
        /// The colour setters are write-only and only store the brush; it shows on screen the next
        /// time IsValuePositive is assigned, which happens on every Value set.
        /// </summary>
        public  SolidColorBrush NamePosColor
        {
            set { m_namePosColor = value; }
        }
        public  SolidColorBrush NameNegColor
        {
            set { m_nameNegColor = value; }
        }
        public  SolidColorBrush ValuePosColor
        {
            set { m_valuePosColor = value; }
        }
        public  SolidColorBrush ValueNegColor
        {
            set { m_valueNegColor = value; }
        }

        public  double   PL
        {
            get { return _pl; }
            set
            {
                _pl = value;
                // Zero gives white, negative red, positive green; a later Value set overwrites
                // this foreground through IsValuePositive.
                nameLBL.Foreground = (_pl == 0 ? Brushes.White : (_pl < 0 ? Brushes.Red : Brushes.Green));
            }
        }

        public  double  Value {
            get { return _value; }
            set {
                    _value = value;
                    // UpdateValue runs before the colours and label are set; the label format
                    // reads _value, which is already stored on the line above.
                    UpdateValue(_value);
                    // Согласовываем цвета:
                    IsValuePositive = value > 0;
                    // Example: 3.14159 shows "3.14 %", 12.345 shows "12.3 %".
                    valueLBL.Content = value.ToString(m_valueFormat) + " %";
                }
        }

        public  bool    IsValuePositive
        {
            get { return m_isValuePositive; }
            set
            {
                m_isValuePositive   = value;
                var  obj          = m_isValuePositive ? m_valuePosColor : m_valueNegColor;
                // A zero value whitens the labels, but the arc still takes the positive or
                // negative brush.
                valueLBL.Foreground = _value == 0 ? Brushes.White : obj;
                arcID.Stroke        = obj;
                obj                 = m_isValuePositive ? m_namePosColor : m_nameNegColor;
                nameLBL.Foreground  = _value == 0 ? Brushes.White : obj;
            }
        }

        /// <summary>
        /// Created only in InitStartParams when the control has no context menu yet; the alert
        /// checks test it for null.
        /// </summary>
        protected List<CAlertParams>        m_listAlerts;       // Alerts users set manually

        #endregion MEMBERS

        #region PROPERTIES

        // Parameters that affect design
        // Some parameters (if changed!) affect design:
        private string  m_valueFormat
        { get
            {
                // Switches on the magnitude of the stored value, so negative values below 10 in
                // magnitude also get two decimals.
                return (Math.Abs(_value) < 10) ? "F2" : "F1";
            }
        }

        #endregion PROPERTIES

        #region FIELDS

        /// <summary>
        /// These initial values are reset by InitStartParams in both constructors.
        /// </summary>
        private double  _maxValue = 100;
        private double  _value = 1;
        private bool    m_isValuePositive = true;

        private SolidColorBrush       m_namePosColor = new SolidColorBrush(Color.FromRgb(85, 194, 65));
        private SolidColorBrush       m_nameNegColor = new SolidColorBrush(Color.FromRgb(227, 14, 0));
        private SolidColorBrush       m_valuePosColor = (new BrushConverter().ConvertFromString("#FF3eb5f1") as SolidColorBrush);
        private SolidColorBrush       m_valueNegColor = Brushes.Orange;

        #endregion FIELDS
    }
}
