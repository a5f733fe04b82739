namespace ControlLib
{
	/// <summary>
	/// Look of a GaugeControl.
	/// </summary>
	public enum eGaugeStyle
	{
		Default
	}
}
