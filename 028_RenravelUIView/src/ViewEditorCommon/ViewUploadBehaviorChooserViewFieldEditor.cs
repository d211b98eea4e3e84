/*
 * Specializes the view behavior chooser for upload behaviors by adding the Upload flag to the base
 * default process classification. During initialization the process is always named after the
 * field's value provider. Only when no process with that id exists yet does it also get the
 * classification, a default behavior diagram and a save.
 */
using Renravel.Common.Attribute;
using MiriRa.Process;
using MiriRa.View;
using Renravel.UI.View.ProcessEditor;

namespace Renravel.UI.View.ViewEditorCommon
{
    [UsedImplicitly]
    public class ViewUploadBehaviorChooserViewFieldEditor : ViewBehaviorChooserViewFieldEditor
    {
        protected override ProcessClassificationType DefaultProcessClassificationType
        {
            get
            {
                return base.DefaultProcessClassificationType | ProcessClassificationType.Upload; 
            }
        }

        protected override void PerformViewBehaviorInitialization(ViewElementDisplayField viewElementDisplayField, IViewElementPropertiesEditorViewModel propertiesEditorViewModel, ViewElementContainerEditorViewModelBase viewEditorViewModel, IProcessEditorViewModel model)
        {
            // This is set on every call, even for an existing process; a provider named Photo
            // gives OnPhoto.
            model.ProcessName = "On" + propertiesEditorViewModel.ViewElementFieldValueProvider.Name;
            if (ProcessDefinitionService.Current.FindById(model.ProcessDefinition.Id) == null)
            {
                // The classification is set before the diagram is built and the process is saved,
                // so the saved process carries the Upload flag.
                model.ProcessDefinition.Classification |= DefaultProcessClassificationType;
                viewEditorViewModel.BuildDefaultViewBehaviorProcessDiagram(model.ProcessDefinition, viewElementDisplayField, propertiesEditorViewModel);
                SaveProcess(model);
            }
        }
    }
}
