namespace ControlLib
{
	/// <summary>
	/// NumericUpDown that remembers whether the user has entered a value: IsAssigned becomes true
	/// when the user types or steps a value; values set from code leave it as it is.
	/// </summary>
	public class NumericUpDownAuto : NumericUpDown
	{
		public bool IsAssigned { get; set; }

		protected override void OnUserChange()
		{
			IsAssigned = true;
		}
	}
}
