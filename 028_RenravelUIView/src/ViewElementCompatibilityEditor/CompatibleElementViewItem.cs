/*
 * Wraps one view element definition as a checkable list entry. Setting IsChecked to a new value
 * raises PropertyChanged, and the property items that hold this entry read IsChecked when they are
 * asked rather than listening for the event.
 */
namespace Renravel.UI.View.ViewElementCompatibilityEditor
{
	using System.ComponentModel;
	using Renravel.Common.Utility;
	using MiriRa.Common;
	using MiriRa.View;
	using Renravel.UI.Common.UserControls;

	public class CompatibleElementViewItem : INotifyPropertyChanged, ICheckBoxListItem
	{
		private bool isChecked;
		private IViewElementDefinition compatibleElement;
		public event PropertyChangedEventHandler PropertyChanged;

		public bool IsChecked
		{
			get
			{
				return isChecked;
			}

			set
			{
				// Assigning the same value returns early, so no change notification fires when
				// nothing changed.
				if (isChecked == value)
				{
					return;
				}
				isChecked = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsChecked)));
			}
		}

		public IViewElementDefinition CompatibleElement
		{
			get
			{
				return compatibleElement;
			}
			private set
			{
				if (object.Equals(compatibleElement, value))
				{
					return;
				}
				compatibleElement = value;
				// CompatibleElementName is derived from the element, so bindings to the name are
				// notified together with the element.
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(CompatibleElementName)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(CompatibleElement)));
			}
		}

		public string CompatibleElementName
		{
			get
			{
				// Throws NullReferenceException if the item was constructed with a null element.
				return CompatibleElement.Name;
			}
		}

		public CompatibleElementViewItem(IViewElementDefinition compatibleElement)
		{
			CompatibleElement = compatibleElement;
		}

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			// Copying the delegate to a local keeps the null check and the invoke on the same
			// snapshot even if a handler unsubscribes in between.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, eventArgs);
			}
		}
	}
}
