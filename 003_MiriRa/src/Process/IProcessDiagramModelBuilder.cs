using System;

namespace MiriRa.Process
{
    /// <summary>
    ///     The ProcessDiagramModelAdapter is a helper class making it easier to add nodes to the process model, by
    ///     abstracting a lot of boilerplate code away. It enables the injection of nodes into an existing process model,
    ///     without any knowledge of the nodes nor the context, apart from the a type assertion. For this reason it always
    ///     have to run on a default configuration.
    ///     A possible application of such big runs, is to inject support for a certain renravel feature after code generation,
    ///     thus inflating the expression while keeping generation cost at a reasonable level.
    ///     Please mainain chainability at all times.
    /// </summary>
    public interface IProcessDiagramModelBuilder
    {
        #region Properties

        /// <summary>
        ///     Get or set process diagram model.
        /// </summary>
        IProcessDiagramModel ProcessDiagramModel { get; set; }

        #endregion

        #region Methods

        /// <summary>
        ///     Appends a node right to the process node and sets some intenal values. This method also supports dynamicy.
        /// </summary>
        /// <typeparam name="TNode">Type Extender</typeparam>
        /// <param name="connectToPrevious">True if the predecessor node to be connected to last node.</param>
        /// <param name="description">Commment section.</param>
        /// <param name="configurationAction">Pass generic class creation code.</param>
        IProcessDiagramModelBuilder AppendNode<TNode>(bool connectToPrevious = true, string description = null, Action<TNode> configurationAction = null)
            where TNode : ProcessNodeBase, IProcessNode;

        #endregion
    }
}
