/*
 * Base for lookup instructions holding the criteria, sort criteria and variable definitions.
 * BuildCriteriaExpressions turns each boolean criterion into an expression using these variable
 * definitions and the caller's operating context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Expression;
using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
    public abstract class LookupInstructionNode : InstructionNodeBase, ILookupInstructionNode
    {
        public bool IsSortCriteriaDynamic { get; set; }

        public IVariableDefinitionCollection VariableDefinitions { get; set; }

        public IEnumerable<BooleanExpression> CriteriaExpressions { get; set; }

        public IEnumerable<SortCriteria> SortCriteriaCollection { get; set; }

        public IEnumerable<IExpression> BuildCriteriaExpressions( IOperatingContext operatingContext )
        {
            try
            {
                // The query is deferred: ToExpression runs only when the caller enumerates the
                // result, so exceptions it throws surface there, outside this catch. A null
                // CriteriaExpressions throws at once here and is logged.
                return 
                    from booleanExpression in this.CriteriaExpressions
                    select booleanExpression.ToExpression( this.VariableDefinitions, operatingContext );
            }
            catch( Exception e )
            {
                ExceptionLogger.LogException( e, "building criteria expressions" );
                throw;
            }
        }
    }
}
