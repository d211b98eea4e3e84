/*
 * Abstract SOAP body node. After base Init has built the uses statements and assignments, this
 * Init copies ten named assignments into its properties. Names that are not assigned give
 * string.Empty, except the secure-connection flag, which is parsed as a boolean.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class SoapServiceProcessBodyNode : ServiceProcessBodyNodeBase
{
    public string ServiceAddressName { get; set; }
    public string ServiceAction { get; set; }
    public string ServiceReplyAction { get; set; }
    public string ServiceNamespace { get; set; }
    public string Use { get; set; }
    public string Style { get; set; }
    public string SoapVersion { get; set; }
    public bool IsSecureConnection { get; set; }
    public string ConfigurationName { get; set; }

    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);

        // This must follow base.Init, because base.Init is what sets VariableAssignmentsNode.
        PopulateServiceVariables(VariableAssignmentsNode);
    }

    private void PopulateServiceVariables(VariableAssignmentsNode variableAssignmentsNode)
    {
        this.ServiceAddressName = PopulateServiceVariable(variableAssignmentsNode, "ServiceAddressName");
        this.ServiceMethod = PopulateServiceVariable(variableAssignmentsNode, "Method");
        this.ServiceAction = PopulateServiceVariable(variableAssignmentsNode, "Action");
        this.ServiceReplyAction = PopulateServiceVariable(variableAssignmentsNode, "ReplyAction");
        this.ServiceNamespace = PopulateServiceVariable(variableAssignmentsNode, "ServiceNamespace");
        this.Use = PopulateServiceVariable(variableAssignmentsNode, "Use");
        this.Style = PopulateServiceVariable(variableAssignmentsNode, "Style");
        this.SoapVersion = PopulateServiceVariable(variableAssignmentsNode, "SoapVersion");
        // bool.Parse accepts only "true" or "false", ignoring case and surrounding whitespace. A
        // missing IsSecureConnection assignment yields string.Empty, which makes Init throw
        // FormatException, just as a value such as "yes" would.
        this.IsSecureConnection = bool.Parse(PopulateServiceVariable(variableAssignmentsNode, "IsSecureConnection"));
        this.ConfigurationName = PopulateServiceVariable(variableAssignmentsNode, "ConfigurationName");
    }
}
