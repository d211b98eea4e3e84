using MiriRa.Process;

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    /// Bundles a process definition with its template flag so both can travel as a single command
    /// parameter.
    /// </summary>
    public class AddProcessPropertyCommandParameter
    {
        /// <summary>
        /// ProcessDefinition to which the property will be added.
        /// </summary>
        public IProcessDefinition ProcessDefinition { get; private set; }

        /// <summary>
        /// Is the ProcessDefinition a template definition.
        /// </summary>
        public bool IsTemplateProcess { get; private set; }

        /// <summary>
        /// Both values are set only here; their private setters keep them unchanged afterwards.
        /// </summary>
        public AddProcessPropertyCommandParameter(IProcessDefinition processDefinition, bool isTemplateProcess)
        {
            IsTemplateProcess = isTemplateProcess;
            ProcessDefinition = processDefinition;
        }
    }
}
