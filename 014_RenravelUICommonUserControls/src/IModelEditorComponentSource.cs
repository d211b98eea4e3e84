/*
 * Contract for the source editor behind a model editor. It holds the model definition and its
 * operating context, a change monitor, pending changes keyed by identifier, the selected property,
 * and save state flags (dirty, saving, locked, never saved). It offers check-out, refresh, save
 * and post-save steps, plus a pre-save event. CanExecuteSaveCommand takes a flag telling it
 * whether to ignore the dirty state.
 */
using System;
using System.Collections.Generic;

using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Composition;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Common;

namespace Renravel.UI.Common.UserControls
{
	public interface IModelEditorComponentSource<TModelDefinition> where TModelDefinition : class, IModelDefinition
	{
		ChangeMonitor ChangeMonitor { get; set; }
		bool HasNeverBeenSaved { get; set; }
		bool IsDirty { get; set; }
		bool IsLocked { get; }
		bool IsSaving { get; set; }
		TModelDefinition ModelDefinition { get; }
		Dictionary<Identifier, IEntityDefinition> ModelDefinitionsWithPendingChanges { get; set; }
		IOperatingContext OperatingContext { get; }
		IEntityDataItem SelectedProperty { get; set; }
		bool ShowExpandedTab { get; set; }


		bool CanExecuteSaveCommand(bool ignoreDirty);
		void CheckOut();
		void PerformPostSaveProcessing();
		void RefreshModel();
		void Save();

		event EventHandler OnPreSaveEventHandler;
	}
}
