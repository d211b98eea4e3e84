/*
 * Builds the AST node for running an attached process. It reads the attached-process type, entity
 * name and process name as token text from children 0 to 2 and wraps child 3 as the process body.
 * BuildProcessVariableName relies on Init having already set the entity and process names.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ExecuteAttachedProcessNode : AstNodeBase<SourceCodeContext>
    {
        public string AttachedProcessType { get; set; }
        public string EntityName { get; set; }
        public string ProcessName { get; set; }
        public string QualifiedProcessName { get; set; }
        public ExecuteProcessBodyNode ExecuteProcessBodyNode { get; set; }


        public string ProcessVariableName { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            AttachedProcessType = treeNode.ChildNodes[0].FindTokenAndGetText();
            EntityName = treeNode.ChildNodes[1].FindTokenAndGetText();
            ProcessName = treeNode.ChildNodes[2].FindTokenAndGetText();
            // Joins entity and process name with a dot, so entity Policy and process Renew give
            // Policy.Renew.
            QualifiedProcessName = $"{EntityName}.{treeNode.ChildNodes[2].FindTokenAndGetText()}";

            ExecuteProcessBodyNode = (ExecuteProcessBodyNode)AddChild("Execute Process Body", treeNode.ChildNodes[3]);

            AsString = ProcessName;
        }

        /// <summary>
        /// Concatenates entity and process name with no separator, then applies
        /// GetProcessSpecificName and then ToCamelCase to the result, in that order; Init must have
        /// run first to supply both names.
        /// </summary>
        protected string BuildProcessVariableName()
        {
            return $"{EntityName}{ProcessName}".GetProcessSpecificName().ToCamelCase();
        }
    }
}
