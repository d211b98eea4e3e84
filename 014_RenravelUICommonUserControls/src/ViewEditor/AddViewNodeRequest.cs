using MiriRa.View;

namespace Renravel.UI.Common.UserControls.ViewEditor
{
    /// <summary>
    /// Carries what is needed to add a view element node to a container.
    /// </summary>
    public class AddViewNodeRequest
    {
        public ICompatibleViewElementContainerProvider ParentContainer { get; set; }

        public IViewElementDefinition ChildViewElement { get; set; }
    }
}
