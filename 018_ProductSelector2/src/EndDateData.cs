/*
 * Holds a single string, EndDateValue, for data binding, and raises PropertyChanged with that name
 * each time a setter call changes it.
 */
using System.ComponentModel;

namespace ProductSelector2
{
	public class EndDateData : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		protected void Notify(string propName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}

		public string EndDateValue
		{
			get
			{
				return this._EndDateValue;
			}
			set
			{
				// Equal strings return early, so assigning the same text again raises no event.
				if (this._EndDateValue == value)
				{
					return;
				}
				this._EndDateValue = value;
				this.Notify("EndDateValue");
			}
		}
		private string _EndDateValue = "1234";
	}
}
