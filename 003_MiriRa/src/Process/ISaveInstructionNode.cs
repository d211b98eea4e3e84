using MiriRa.Expression;

namespace MiriRa.Process
{
    /// <summary>
    ///     Provides access to the entity save instruction node.
    /// </summary>
    public interface ISaveInstructionNode : IInstructionNode
    {
        #region Properties

        /// <summary>
        /// Saves the entity given by EntityExpression, with CurrentUserExpression naming the user.
        /// </summary>
        IExpression CurrentUserExpression { get; set; }

        IExpression EntityExpression { get; set; }

        #endregion
    }
}
