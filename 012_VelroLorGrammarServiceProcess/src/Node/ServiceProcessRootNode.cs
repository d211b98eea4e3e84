/*
 * Abstract root of a parsed service process. It inspects only the first parse child and, based on
 * that child's grammar term name, stores it in the one property for its kind of definition: SOAP,
 * REST or gRPC, each either plain or Renravel. Because the switch runs once, at most one of the
 * six properties is set per Init, and the kind that was parsed shows in which property is
 * non-null.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class ServiceProcessRootNode : AstNodeBase<SourceCodeContext>
{
    public SoapServiceProcessDefinitionNode SoapServiceProcessDefinitionNode { get; set; }
    public RenravelSoapServiceProcessDefinitionNode RenravelSoapServiceProcessDefinitionNode { get; set; }
    public RenravelRestServiceProcessDefinitionNode RenravelRestServiceProcessDefinitionNode { get; set; }
    public RestServiceProcessDefinitionNode RestServiceProcessDefinitionNode { get; set; }

    public RenravelGrpcServiceProcessDefinitionNode RenravelGrpcServiceProcessDefinitionNode { get; set; }
    public GrpcServiceProcessDefinitionNode GrpcServiceProcessDefinitionNode { get; set; }
    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);

        // The match is on the exact term name string, so renaming a term in the grammar requires
        // changing its case here as well. A name that has no case adds no child and leaves all six
        // properties null.
        switch (treeNode.ChildNodes[0].Term.Name) 
        {
            case "soap_service_process_definition": 
                this.SoapServiceProcessDefinitionNode = (SoapServiceProcessDefinitionNode)AddChild("External Service Process Definition", treeNode.ChildNodes[0]);
                break;
            case "renravel_soap_service_process_definition":
                this.RenravelSoapServiceProcessDefinitionNode = (RenravelSoapServiceProcessDefinitionNode)AddChild("Renravel Soap Service Process Definition", treeNode.ChildNodes[0]);
                break;
            case "renravel_rest_service_process_definition":
                this.RenravelRestServiceProcessDefinitionNode = (RenravelRestServiceProcessDefinitionNode)AddChild("Renravel Rest Service Process Definition", treeNode.ChildNodes[0]);
                break;
            case "rest_service_process_definition":
                this.RestServiceProcessDefinitionNode = (RestServiceProcessDefinitionNode)AddChild("Rest Service Process Definition", treeNode.ChildNodes[0]);
                break;
            case "renravel_grpc_service_process_definition":
                this.RenravelGrpcServiceProcessDefinitionNode = (RenravelGrpcServiceProcessDefinitionNode)AddChild("Renravel Grpc Service Process Definition", treeNode.ChildNodes[0]);
                break;
            case "grpc_service_process_definition":
                this.GrpcServiceProcessDefinitionNode = (GrpcServiceProcessDefinitionNode)AddChild("Grpc Service Process Definition", treeNode.ChildNodes[0]);
                break;
        }

        // The label is set whichever branch ran, including when no branch ran at all.
        this.AsString = "Service Process Root";
    }
}
