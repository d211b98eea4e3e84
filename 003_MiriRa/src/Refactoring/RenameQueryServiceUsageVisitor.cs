using MiriRa.Process;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Visitor to rename query service name
    /// </summary>
    public class RenameQueryServiceUsageVisitor : IQueryServiceUsageVisitor
    {
        /// <summary>
        /// The name given to usages of the query service; both visit methods currently leave usages
        /// unchanged and never read it.
        /// </summary>
        private readonly string _newQueryServiceName;
        private readonly ModelDefinitionRefactoringSession _refactoringSession;

        #region Constructors 

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="newQueryServiceName">The new query service name</param> 
        public RenameQueryServiceUsageVisitor(string newQueryServiceName,
                                             ModelDefinitionRefactoringSession refactoringSession)
        {
            _newQueryServiceName = newQueryServiceName;
            _refactoringSession = refactoringSession;
        }        

        #endregion Constructors
        #region Public Methods 

        /// <summary>
        /// Visits the specified expression query service usage
        /// </summary>
        /// <param name="expressionQueryServiceUsage">The expression query service usage</param>
        public void Visit(ExpressionQueryServiceUsage expressionQueryServiceUsage)
        {
        }

        /// <summary>
        /// Visits the specified query service usage
        /// </summary>
        /// <param name="queryServiceUsage">The query service usage</param>
        public void Visit(QueryServiceUsage queryServiceUsage)
        {
        }

        #endregion Public Methods
    }
}
