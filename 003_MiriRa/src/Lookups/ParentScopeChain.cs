namespace MiriRa.Process
{
    /// <summary>
    /// This is a linked list of scopes walked from the innermost outwards. A null ParentScope marks
    /// the outermost scope.
    /// </summary>
    public class ParentScopeChain
    {
        /// <summary>
        /// Gets or sets the current scope.
        /// </summary>
        /// <value>The current scope.</value>
        public Scope CurrentScope { get; private set; }

        /// <summary>
        /// Gets or sets the parent scope.
        /// </summary>
        /// <value>The parent scope.</value>
        public ParentScopeChain ParentScope { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentScopeChain"/> class.
        /// </summary>
        /// <param name="currentScope">The current scope.</param>
        public ParentScopeChain(Scope currentScope)
            : this(currentScope, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentScopeChain"/> class.
        /// </summary>
        /// <param name="currentScope">The current scope.</param>
        /// <param name="parentScope">The parent scope.</param>
        public ParentScopeChain(Scope currentScope, ParentScopeChain parentScope)
        {
            CurrentScope = currentScope;
            // The parent may be null, which is what the one-argument constructor passes.
            ParentScope = parentScope;
        }
    }
}
