/*
 * Groups the property items of one container view element and reports whether any of them has a
 * checked compatible element. No check state is stored here. CheckedContainerPropertyItems filters
 * on every read by asking each ContainerPropertyViewItem, which in turn reads IsChecked on its
 * CompatibleElementViewItems. Bindings are told about CheckedContainerPropertyItems only when
 * ContainerPropertyItems is assigned, and the shown code assigns it only in the constructor.
 */
namespace Renravel.UI.View.ViewElementCompatibilityEditor
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.ComponentModel;
	using Renravel.Common.Utility;
	using MiriRa.Common;
	using MiriRa.View;

	public class ContainerElementViewItem : INotifyPropertyChanged
	{
		private IViewElementDefinition containerViewElement;
		public event PropertyChangedEventHandler PropertyChanged;
		private ObservableCollection<ContainerPropertyViewItem> containerPropertyItems;

		public IViewElementDefinition ContainerViewElement
		{
			get
			{
				return containerViewElement;
			}
			private set
			{
				if (object.Equals(containerViewElement, value))
				{
					return;
				}
				containerViewElement = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(ContainerName)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(ContainerViewElement)));
			}
		}

		public ObservableCollection<ContainerPropertyViewItem> ContainerPropertyItems
		{
			get
			{
				return containerPropertyItems;
			}
			private set
			{
				// ObservableCollection does not override Equals, so this compares references. In
				// the constructor the field is still null, so the new collection is always stored.
				if (object.Equals(ContainerPropertyItems, value))
				{
					return;
				}
				containerPropertyItems = value;
				// The checked list is derived from this collection, so its binding is notified as
				// well.
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(CheckedContainerPropertyItems)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(ContainerPropertyItems)));
			}
		}

		public IList<ContainerPropertyViewItem> CheckedContainerPropertyItems
		{
			get
			{
				// Builds a new list on each read. For example, with three property items where
				// only the second has a checked element, the result holds just that one item.
				return ContainerPropertyItems.Where(containerPropertyItem => containerPropertyItem.AreAnyCompatibleElementsChecked()).ToList();
			}
		}

		public string ContainerName
		{
			get
			{
				return ContainerViewElement.Name;
			}
		}

		public ContainerElementViewItem(IViewElementDefinition containerViewElement, IList<ContainerPropertyViewItem> containerPropertyViewItems)
		{
			ContainerViewElement = containerViewElement;
			// Copies the caller's list into a new collection, so later changes to the caller's
			// list are not seen here.
			ContainerPropertyItems = new ObservableCollection<ContainerPropertyViewItem>(containerPropertyViewItems);
		}

		public bool AreAnyCompatiblePropertiesChecked()
		{
			// False when there are no property items or when none has a checked element.
			return CheckedContainerPropertyItems.Any();
		}

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, eventArgs);
			}
		}
	}
}
