/*
 * Tracks one running process for the debugger: the instruction it last reached and its variable
 * scopes. Process scopes sit on a stack, and each block scope is linked to the scope that was
 * current when it was pushed, so PopBlockScope climbs back through those links. Variable writes
 * and all queries go to the current scope, which PushProcessScope must set before any of them.
 */
namespace Debugging.Frames {
    using System.Collections.Generic;
    using Debugging;
    using Evaluation;

    internal class ProcessFrame {

        /// <summary>
        /// Holds the process scopes.
        /// </summary>
        private readonly System.Collections.Generic.Stack<VariableScope> processScopes;

        /// <summary>
        /// Holds the currentInstruction.
        /// </summary>
        private Instruction currentInstruction;

        /// <summary>
        /// Holds the current scope.
        /// </summary>
        private VariableScope currentScope;

        /// <summary>
        /// The CurrentInstruction.
        /// </summary>
        /// <returns>The <see cref="Instruction" />.</returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Instruction CurrentInstruction() {
            return this.currentInstruction;
        }

        /// <summary>
        /// The SetInstruction.
        /// </summary>
        /// <param name="value">The value<see cref="Instruction" />.</param>
        [System.Runtime.CompilerServices.MethodImpl(
           System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetInstruction(Instruction value) {
            // Called by the handler at each instruction of this process, before it decides whether
            // to pause.
            this.currentInstruction = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private VariableScope GetCurrentScope() {
            return this.currentScope;
        }

        [System.Runtime.CompilerServices.MethodImpl(
           System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetCurrentScope(VariableScope value) {
            this.currentScope = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessFrame" /> class.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ProcessFrame() {
            this.processScopes = new System.Collections.Generic.Stack<VariableScope>();
        }

        /// <summary>
        /// The GetObjectVariables.
        /// </summary>
        /// <param name="objectPath">The objectPath<see cref="string" />.</param>
        /// <param name="propertiesToRetrieve">
        /// The propertiesToRetrieve<see cref="System.Collections.Generic.IEnumerable{string}" />.
        /// </param>
        /// <returns>The <see cref="System.Collections.Generic.IEnumerable{Variable}" />.</returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.Collections.Generic.IEnumerable<Variable> GetObjectVariables(
            string objectPath, 
            System.Collections.Generic.IEnumerable<string> propertiesToRetrieve) {

            // Needs a current scope: GetCurrentScope returns null before PushProcessScope or after
            // the last PopProcessScope.
            return this.GetCurrentScope().GetMemberVariables(objectPath, propertiesToRetrieve);
        }

        /// <summary>
        /// The GetMemberValue.
        /// </summary>
        /// <param name="memberPath">The memberPath<see cref="string" />.</param>
        /// <returns>The <see cref="Variable" />.</returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Variable GetMemberValue(string memberPath) {
            // Resolves the path in the current scope, with the same need for a current scope.
            return this.GetCurrentScope().ResolvePath(memberPath);
        }

        /// <summary>
        /// The GetScopeVariables.
        /// </summary>
        /// <returns>The <see cref="System.Collections.Generic.IEnumerable{Variable}" />.</returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.Collections.Generic.IEnumerable<Variable> GetScopeVariables() {
            return this.GetCurrentScope().GetAllVariables();
        }

        /// <summary>
        /// The AddVariable.
        /// </summary>
        /// <param name="variableName">The variableName<see cref="string" />.</param>
        /// <param name="value">The value<see cref="object" />.</param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddVariable(string variableName, object value) {
            // Checked so a write with no scope fails with InvalidOperationException rather than a
            // null dereference.
            if (this.GetCurrentScope() == null) {
                throw new System.InvalidOperationException(
                    "Cannot add a variable if no scope has been defined. Use BeginScope() to define a scope.");
            }

            this.GetCurrentScope().SetVariable(variableName, value);
        }

        /// <summary>
        /// The PushBlockScope.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void PushBlockScope() {
            // The new scope takes the current one as parent, and PopBlockScope follows that link
            // back.
            this.SetCurrentScope(new VariableScope(this.GetCurrentScope()));
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void PopBlockScope() {
            // A scope without a parent is left current, so popping more blocks than were pushed
            // stops there instead of clearing the scope.
            if (this.GetCurrentScope().GetParent() != null) {
                this.SetCurrentScope(this.GetCurrentScope().GetParent());
            }
        }

        /// <summary>
        /// The PushProcessScope.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void PushProcessScope() {
            // The new scope becomes current, replacing any block scope that was current.
            this.processScopes.Push(new VariableScope());
            this.SetCurrentScope(this.processScopes.Peek());
        }

        /// <summary>
        /// The PopProcessScope.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void PopProcessScope() {
            // Goes back to the previous process scope itself, not to a block scope pushed under
            // it. Example: push P1, block B1, push P2, pop: current is P1. With no scope left,
            // current becomes null and AddVariable throws.
            if (this.processScopes.Count > 0) {
                this.processScopes.Pop();
                this.SetCurrentScope(this.processScopes.Count > 0 ? this.processScopes.Peek() : null);
            } else {
                // Popping with no process scopes only clears the current scope.
                this.SetCurrentScope(null);
            }
        }
    }
}
