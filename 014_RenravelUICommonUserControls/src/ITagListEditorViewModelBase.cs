/*
 * View-model contract for a tag list, exposing a command that deletes a tag.
 */
using MiriRa.Taxonomy;
using Prism.Commands;

namespace Renravel.UI.Common.UserControls
{
	public interface ITagListEditorViewModelBase
	{
		DelegateCommand<Tag> DeleteTagCommand {get; set;}
	}
}
