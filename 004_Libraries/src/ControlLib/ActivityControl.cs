namespace ControlLib
{
	/// <summary>
	/// User-level log (the Activity tab): a JournalControl, with the same Write/Clear.
	/// JournalControl's InitializeComponent loads its own XAML, so no XAML here.
	/// </summary>
	public class ActivityControl : JournalControl
	{
	}
}
