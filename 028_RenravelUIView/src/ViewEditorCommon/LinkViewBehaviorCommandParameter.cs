/*
 * Wraps one process definition, set at construction and replaceable later, so it can travel as a
 * single command parameter object.
 */
using MiriRa.Process;

namespace Renravel.UI.View.ViewEditorCommon
{
    public class LinkViewBehaviorCommandParameter
    {
        public IProcessDefinition ProcessDefinition { get; set; }

        public LinkViewBehaviorCommandParameter(IProcessDefinition processDefinition)
        {
            ProcessDefinition = processDefinition;
        }
    }
}
