/*
 * Pairs one entity definition property of a container with the elements that may be placed in it,
 * and reports which of those elements are checked. CheckedCompatibleElements filters on IsChecked
 * at each read. ContainerElementViewItem calls AreAnyCompatibleElementsChecked to decide whether
 * this property counts as selected.
 */
namespace Renravel.UI.View.ViewElementCompatibilityEditor
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using Renravel.Common.Utility;
	using MiriRa.Entity;

	public class ContainerPropertyViewItem : INotifyPropertyChanged
	{
		private SimpleEntityDefinitionProperty containerProperty;
		public event PropertyChangedEventHandler PropertyChanged;
		private ObservableCollection<CompatibleElementViewItem> compatibleElements;

		public SimpleEntityDefinitionProperty ContainerProperty
		{
			get
			{
				return containerProperty;
			}
			private set
			{
				if (object.Equals(containerProperty, value))
				{
					return;
				}
				containerProperty = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(PropertyName)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(ContainerProperty)));
			}
		}

		public ObservableCollection<CompatibleElementViewItem> CompatibleElements
		{
			get
			{
				return compatibleElements;
			}
			private set
			{
				// This is a reference comparison. The field is null during construction, so the
				// constructor's collection is always stored and notified.
				if (object.Equals(CompatibleElements, value))
				{
					return;
				}
				compatibleElements = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(CheckedCompatibleElements)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(CompatibleElements)));
			}
		}

		public IList<CompatibleElementViewItem> CheckedCompatibleElements
		{
			get
			{
				// For example, with elements A, B and C where only C is checked, this returns a
				// new list holding just C.
				return CompatibleElements.Where(compatibleViewElementItem => compatibleViewElementItem.IsChecked).ToList();
			}
		}

		public string PropertyName
		{
			get
			{
				// Throws NullReferenceException if the item was constructed with a null property.
				return ContainerProperty.Name;
			}
		}

		public ContainerPropertyViewItem(SimpleEntityDefinitionProperty containerProperty, IList<CompatibleElementViewItem> compatibleElementViewItems)
		{
			ContainerProperty = containerProperty;
			// Copies the given list, so the caller's list and this collection change independently
			// afterwards.
			CompatibleElements = new ObservableCollection<CompatibleElementViewItem>(compatibleElementViewItems);
		}

		public bool AreAnyCompatibleElementsChecked()
		{
			// False for an empty element list as well as when nothing is checked.
			return CheckedCompatibleElements.Any();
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
