using Renravel.Common.Identifiers;

namespace MiriRa.Process
{
    /// <summary>
    /// Expression to calculate a value during the process
    /// </summary>
    public class PageInstructionNodeElementExpression
    {
        /// <summary>
        /// Target element id. 
        /// </summary>
        public Identifier TargetElementId { get; set; }

        /// <summary>
        /// Value expression. 
        /// </summary>
        public Expression.IExpression ValueExpression { get; set; }
    }
}
