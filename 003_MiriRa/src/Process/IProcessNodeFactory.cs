/*
 * Creates process nodes bound to a diagram context, chosen either by a generic type parameter or
 * by a runtime Type.
 */
namespace MiriRa.Process
{
    public interface IProcessNodeFactory
    {
        #region Methods

        TNode CreateNode<TNode>(IProcessDiagramContext processDiagramContext)
            where TNode : IProcessNode;

        ProcessNodeBase CreateNode(System.Type nodeType, IProcessDiagramContext processDiagramContext);

        #endregion
    }
}
