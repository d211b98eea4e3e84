/*
 * Exposes a settable ProcessEntityDefinitionProperty for nodes that refer to a process.
 */
using MiriRa.Entity;

namespace MiriRa.Process
{
    public interface IProcessExecutionNode
    {
        #region Properties

        ProcessEntityDefinitionProperty ProcessProperty { get; set; }

        #endregion
    }
}
