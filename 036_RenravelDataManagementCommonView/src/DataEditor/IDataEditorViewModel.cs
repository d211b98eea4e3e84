/*
 * Defines the contract for a data-editor view model that edits IEntityDefinition models, takes
 * part in Prism navigation and activation, raises property-change notifications, accepts
 * DataEditorNavigationParameters and is disposable. Its members cover list and read-only modes, a
 * parent entry and property for related tables, and edit, checkout and delete actions.
 */
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using MiriRa.Data;
using MiriRa.Entity;
using Renravel.UI.Common.UserControls;
using Renravel.UI.Common.UserControls.EntityEditorComponent;
using Prism;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Renravel.DataManagement.Common.View.DataEditor
{
	public interface IDataEditorViewModel : IEntityEditorComponentViewModel, IModelEditorComponentViewModel<IEntityDefinition>, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging, IAcceptsParameters<DataEditorNavigationParameters>
	{
		string BreadcrumbPrefix
		{
			get;
			set;
		}

		Dictionary<Identifier, string> CurrencyOptions
		{
			get;
		}

		bool IsList
		{
			get;
			set;
		}

		bool IsReadOnly
		{
			get;
			set;
		}

		/// <summary>
		/// Pairs with ParentPropertyId, and the two share the types of the arguments that
		/// NavigateToRelatedEntityTable takes.
		/// </summary>
		DataEntry ParentDataEntry
		{
			get;
			set;
		}

		Identifier ParentPropertyId
		{
			get;
			set;
		}

		DataValueColumnType RelationshipType
		{
			get;
			set;
		}

		bool CheckOut();

		void DeleteDataEntry(DataEntryViewItem dataEntryViewItem);

		void HandleBeginningEdit();

		void NavigateToRelatedEntityTable(DataEntry parentDataEntry, Identifier parentPropertyId);
	}
}
