/*
 * Wraps an asynchronous process launch in a generated region. It first writes the scheduled event
 * from ScheduleEventMethodCallNode. When an execution priority is set, it adds code that finds
 * that process's EventProcess and stores it with the new priority. Last, it registers the
 * scheduled entity through AsyncEntity.AddEntity with its type name, primary key and effective
 * date.
 */
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Process.Node;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ExecuteAsyncMethodCallNode : Process.Node.ExecuteAsyncMethodCallNode
    {
        #region Overridden Public Methods

        /// <summary>
        /// This method raises and lowers tabs on the context it is given, not a copy. The raise and
        /// lower come in pairs, so the indentation ends where it started.
        /// </summary>
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            var sourceCode = new System.IO.StringWriter();

            sourceCode.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region Execute Async Process" );
            sourceCode.WriteLine();

            // Schedule an Event
            var attachedEntity = ScheduleEventMethodCallNode.EntityQualifiedNameNode.FullyQualifiedName;
            sourceCode.WriteLine( "{0}", ScheduleEventMethodCallNode.GenerateSource( sourceCodeContext ) );

            if( ExecutionPriority != null )
            {
                sourceCode.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// Added to update ExecutionPriority, if necessary" );
                // The generated lookup uses Single on the process-specific name, so at run time it
                // throws unless exactly one EventProcess has that name.
                sourceCode.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "var newEventProcess = EventProcess.QueryAll().Single( targetEventProcess => targetEventProcess.Name == \"{0}\" );", ScheduleEventMethodCallNode.BusinessProcessQualifiedNameNode.ProcessSpecificQualifiedName );
                // The doubled braces in this format string produce one literal "{". The generated
                // code stores the process only when its priority differs from the requested one.
                sourceCode.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "if( newEventProcess.ExecutionPriority != {0} ) {{", ExecutionPriority );
                sourceCodeContext.IncreaseTab();
                sourceCode.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "newEventProcess.ExecutionPriority = {0};", ExecutionPriority );
                sourceCode.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "newEventProcess.Store( newEventProcess.EventRegistration );" );                
                sourceCodeContext.DecreaseTab();
                sourceCode.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
                sourceCode.WriteLine();
            }

            // Add as new Async Entity
            sourceCode.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "VelroLor.Batch.Common.Model.AsyncEntity.AddEntity( {0}.GetTypeName(), {0}.GetPrimaryKeyIdValue(), {1} );", attachedEntity,
                                         ScheduleEventMethodCallNode.EffectiveDateValueNode.GenerateSource( sourceCodeContext ) );
            sourceCode.WriteLine();

            sourceCode.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#endregion" );

            return sourceCode.ToString();
        }

        #endregion
    }
}
