using System.Xaml;
using MiriRa.Process;

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    /// The parameter that gets passed along with a process rename command
    /// </summary>
    public class RenameProcessPropertyCommandParameter
    {
        #region Properties

      /// <summary>
      /// The process definition that the command refers to
      /// </summary>
      public IProcessDefinition ProcessDefinition { get; private set; }

        #endregion Properties

        #region Constructors
        /// <summary>
        /// Constructor for RenameProcessPropertyCommandParameter
        /// </summary>
        public RenameProcessPropertyCommandParameter(IProcessDefinition processDefinition)
        {
            ProcessDefinition = processDefinition;
            
        }
        #endregion Constructors
    }
}
