using System.Globalization;
using System.Windows;
using System.Xml.Serialization;

namespace MT4_CalroLin
{
	// the application's settings: ClassLib.Core's plus the main window's state and bounds
	// (its own XML type name: the base class's is the same, and XmlSerializer refuses the pair)
	[XmlType("AppSettings")]
	public class CAppSettings : ClassLib.Core.CAppSettings
	{
		public WindowState WindowState { get; set; }

		[XmlIgnore]
		public Rect RestoreBounds { get; set; }

		// XmlSerializer cannot write Rect.Empty: it is kept as Rect's own text form
		[XmlElement("RestoreBounds")]
		public string RestoreBoundsText
		{
			get { return RestoreBounds.ToString(CultureInfo.InvariantCulture); }
			set { RestoreBounds = Rect.Parse(value); }
		}

		public CAppSettings()
		{
			WindowState = WindowState.Normal;
			RestoreBounds = Rect.Empty;
		}
	}
}
