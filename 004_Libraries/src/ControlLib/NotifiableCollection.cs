using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace ControlLib
{
	/// <summary>
	/// Observable collection that can raise replace and reset
	/// notifications on demand, so bound views refresh their items.
	/// </summary>
	public class NotifiableCollection<T> : ObservableCollection<T>
	{
		public void UpdateCollection( object newItem, object oldItem)
		{
			// Exceptions from change handlers are swallowed, so a failing bound view never reaches
			// the caller.
			try
			{
				OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Replace, newItem, oldItem));
			}
			catch
			{
			}
		}
		public void ResetCollection()
		{
			try
			{
				// Reset makes bound views re-read every item.
				OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset));
			}
			catch
			{
			}
		}
	}
}
