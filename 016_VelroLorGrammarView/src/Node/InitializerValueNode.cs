/*
 * Turns an initializer value into an AST node by dispatching on the grammar term of its first
 * child. Object, list, option, choice and app-setting initializers become typed child nodes, while
 * literals and any other term keep only their token text. Dependencies gathers the type or source
 * names the value needs, so the list nodes above can merge them upward.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
using System.Collections.Generic;

namespace VelroLor.Grammar.View.Node
{
    public abstract class InitializerValueNode : AstNodeBase<SourceCodeContext>
    {
        public bool IsLiteral { get; set; }
        public string StringValue { get; set; }

        public NewInstanceNode NewInstanceNode { get; set; }
        public NewListInstanceNode NewListInstanceNode { get; set; }
        public OptionDetailNode OptionDetailNode { get; set; }
        public ChoiceDetailNode ChoiceDetailNode { get; set; }
        public RetrieveAppSettingMethodCallNode RetrieveAppSettingMethodCallNode { get; set; }
        public List<string> Dependencies { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The list is created fresh on every Init so each branch can append to it. App-setting
            // calls, literals and unmatched terms leave it empty.
            Dependencies = new List<string>();

            // Term names must match the grammar's non-terminal names exactly. Any name not listed
            // here falls to the default branch.
            switch (treeNode.ChildNodes[0].Term.Name)
            {
                case "new_instance":
                    // Reading the child's Dependencies right after AddChild relies on that child
                    // node having already been initialized.
                    NewInstanceNode = (NewInstanceNode)AddChild("New Instance", treeNode.ChildNodes[0]);
                    Dependencies.AddRange(NewInstanceNode.Dependencies);
                    AsString = "New Instance";
                    break;
                case "new_list_instance":
                    NewListInstanceNode = (NewListInstanceNode)AddChild("New List Instance", treeNode.ChildNodes[0]);
                    Dependencies.AddRange(NewListInstanceNode.Dependencies);
                    AsString = "New List Instance";
                    break;
                case "option_detail":
                    OptionDetailNode = (OptionDetailNode)AddChild("Option Detail", treeNode.ChildNodes[0]);
                    // Option and choice values contribute only their Source string, not the
                    // dependencies of their other assignments.
                    Dependencies.Add(OptionDetailNode.OptionSourceString);
                    AsString = "Option Detail";
                    break;
                case "choice_detail":
                    ChoiceDetailNode = (ChoiceDetailNode)AddChild("Choice Detail", treeNode.ChildNodes[0]);
                    Dependencies.Add(ChoiceDetailNode.ChoiceSourceString);
                    AsString = "Choice Detail";
                    break;
                case "retrieve_app_setting_method_call":
                    RetrieveAppSettingMethodCallNode = (RetrieveAppSettingMethodCallNode)AddChild("Retrieve App Setting Method Call", treeNode.ChildNodes[0]);
                    AsString = "Retrieve App Setting Method Call";
                    break;
                // Literal is the only branch that sets IsLiteral. The default branch also stores
                // the token text but leaves IsLiteral false, so callers can tell a literal from
                // any other token.
                case "literal":
                    IsLiteral = true;
                    StringValue = treeNode.ChildNodes[0].FindTokenAndGetText();
                    AsString = StringValue;
                    break;
                default:
                    StringValue = treeNode.ChildNodes[0].FindTokenAndGetText();
                    AsString = StringValue;
                    break;
            }

            AsString = "Initializer Value";
        }
    }
}
