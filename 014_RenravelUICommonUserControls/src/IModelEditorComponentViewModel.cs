/*
 * Disposable view-model contract for one component of a model editor, bound to a model definition
 * and its source editor. It can refresh from a new definition, optionally synchronizing data,
 * update version control status and report a last-update timestamp.
 */
using System;

using Prism;
using Prism.Regions;

using Renravel.Infrastructure.Composition;
using MiriRa.Common;

namespace Renravel.UI.Common.UserControls
{
	public interface IModelEditorComponentViewModel<TModelDefinition> : IViewModel, IDisposable where TModelDefinition : class, IModelDefinition
	{
		bool DisplayAsTab { get; set; }
		long LastUpdateTimestamp { get; }
		TModelDefinition         ModelDefinition { get; set; }
		IModelEditorComponentSource<TModelDefinition> SourceEditor { get; set; }


		void Refresh(TModelDefinition modelDefinition);
		void Refresh(TModelDefinition modelDefinition, bool synchronizeData);
		void UpdateVersionControlStatus();
	}
}
