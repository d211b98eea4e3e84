namespace MiriRa.Process
{
    /// <summary>
    ///     Ensures predictable variable assignment behavior by scope for any given execution path.
    /// </summary>
    public interface IPathScopeAnalyzerService
    {
        #region Methods

        /// <summary>
        ///     Identifies a common execution path from the given starting node to the next common start / end.
        /// </summary>
        /// <param name="startNode">The node to start from.</param>
        /// <returns>
        ///     Returns an array of nodes, representing a common execution path from the given starting node to the next
        ///     common start / end; if commonEnd is null, has reached last node in this chain. If an AssignNode is encountered,
        ///     its variable is then exposed within context of each node in this path.
        /// </returns>
        PathScopeRegistry DetermineScope(IProcessNode startNode, IProcessDiagramModel diagramModel, ParentScopeChain parentScope, out ProcessNodePathCollection processNodePathCollection);

        #endregion
    }
}
