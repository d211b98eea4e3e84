/*
 * Carries a comment instruction's text together with its own identifier and its process's
 * identifier.
 */
using Renravel.Common.Identifiers;

namespace MiriRa.Process
{
    public interface IShapeCommentInstructionNode : IInstructionNode
    {
        string Description { get; set; }
        Identifier Id { get; set; }
        Identifier ProcessId { get; set; }
    }
}
