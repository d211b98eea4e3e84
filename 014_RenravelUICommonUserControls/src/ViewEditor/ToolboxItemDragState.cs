/*
 * Two phases of dragging a toolbox item: started and completed.
 */
namespace Renravel.UI.Common.UserControls.ViewEditor
{
	public enum ToolboxItemDragState
	{
		Started,
		Completed
	}
}
