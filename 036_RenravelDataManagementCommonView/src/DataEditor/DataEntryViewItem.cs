/*
 * Wraps a DataEntry as a selectable grid row. It raises PropertyChanged when the placeholder flag
 * or the selection changes, and it hands validation to EntityDefinitionService.Current. The parent
 * relationship type decides how writes to IsSelected behave.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

using Renravel.Common.Attribute;
using MiriRa;
using MiriRa.Data;
using MiriRa.Entity;

namespace Renravel.DataManagement.Common.View.DataEditor
{
	public class DataEntryViewItem : INotifyPropertyChanged
	{
		//--- Private class fields ---

		private bool m_IsSelected;
		private DataValueColumnType m_ParentRelationshipType;
		private DataEntry m_DataEntry;
		private DataValueKeyedCollection m_Values;

		//--- Constructors ---
		public DataEntryViewItem(DataEntry dataEntry, DataValueColumnType parentRelationshipType)
		{
			DataEntry = dataEntry;
			Values = dataEntry.DataValues;
			ParentRelationshipType = parentRelationshipType;
		}

		//--- Public class events ---

		public event PropertyChangedEventHandler PropertyChanged;

		//--- Public class properties ---

		public DataEntry DataEntry { get => m_DataEntry; private set => m_DataEntry = value; }

		public bool IsPlaceHolder { 
			get => DataEntry.IsPlaceHolder;
			set {
				// The flag is stored on the wrapped entry, and the event fires on every set, even
				// when the value is unchanged.
				DataEntry.IsPlaceHolder = value;
				OnPropertyChanged("IsPlaceHolder");
			}
		}

		public bool IsSelected { 
			get => m_IsSelected;
			set {
				bool isDifferent = false;
				// Under AlwaysSelected each write acts as a toggle and always raises the event:
				// writing true to a selected row clears it, and any other write stores the value.
				if (ParentRelationshipType == DataValueColumnType.AlwaysSelected)
				{
					// toggle
					if (m_IsSelected && value) 
					{
						m_IsSelected = false;
					}
					else 
					{
						m_IsSelected = value;
					}
					isDifferent = true;
				}
				else if (m_IsSelected != value) 
				{ 
					m_IsSelected = value; 
					isDifferent = true;
				}
			
				if (isDifferent) 
				{
					OnPropertyChanged("IsSelected");
				}
			}
		}

		public DataValueKeyedCollection Values { get => m_Values; set => m_Values = value; }

		public DataValueColumnType ParentRelationshipType { get => m_ParentRelationshipType; set => m_ParentRelationshipType = value; }

		//--- Public class methods ---

		public IEnumerable<ValidationResult> Validate()
		{
			return EntityDefinitionService.Current.ValidateDataEntry(DataEntry);
		}

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copies the handler to a local first so that an unsubscribe between the check and the
			// call cannot cause a null invocation.
			PropertyChangedEventHandler c = PropertyChanged;
			if (c != null)
				c(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
