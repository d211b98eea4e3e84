/*
 * Data-editor view model, generic over a model definition type, that links the definition with its
 * source editor.
 */
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;

namespace Renravel.UI.Common.UserControls
{
	public interface IResourceDataEditorViewModel<TModelDefinition> : IDataEditorViewModel where TModelDefinition : class, IModelDefinition
	{
		TModelDefinition ModelDefinition { get; set; }
		IModelEditorComponentSource<TModelDefinition> SourceEditor {get; set;}
	}
}
