/*
 * Records which variable names have been declared in each Scope, so that a variable is declared
 * only once per visible scope. DeclareVariable finds the instruction's scope, then searches that
 * scope and its outer scopes, then the parent scope chain of enclosing nodes. Only if the name is
 * found nowhere is it added to the instruction's scope. The dictionary persists for the tracker's
 * lifetime, so results depend on the order of earlier calls.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using MiriRa.Process;
using MiriRa.TypeDefinition;

namespace MiriRa.Translation
{
    public class LocalVariableTracker
    {
        /// <summary>
        /// Maps each scope to the member names declared directly in it; outer scopes are searched
        /// separately.
        /// </summary>
        private readonly Dictionary<Scope, HashSet<string>> tracker;

        public LocalVariableTracker()
        {
            tracker = new Dictionary<Scope, HashSet<string>>();
        }

        /// <summary>
        /// Returns true when the variable was newly recorded and false when its name was already
        /// visible from this instruction.
        /// </summary>
        public bool DeclareVariable(IVariableDefinition variableDefinition, IInstructionNode instructionNode)
        {
            try
            {
                var scopeRegistry = instructionNode.ScopeRegistry;
                var node = instructionNode.ProcessNode;
 
                var currentScope = scopeRegistry.RetrieveScope(node, instructionNode.NodePath);

                var isLocalVariableDefined = IsLocalVariableDefined(currentScope, variableDefinition);
                if (!isLocalVariableDefined)
                {
                    // Only reached when the name is not in the current scope or any of its outer
                    // scopes.
                    isLocalVariableDefined = IsLocalVariableDefinedInParentChain(node, scopeRegistry.ParentScope, variableDefinition);
                }

                if (!isLocalVariableDefined)
                {
                    var instructionScope = scopeRegistry.RetrieveScope(node, instructionNode.NodePath);
                    DefineLocalVariableInScope(instructionScope, variableDefinition);
                }
                return !isLocalVariableDefined;
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "declaring variable definition for instruction [{0}]", instructionNode);
                // The exception is logged with the instruction, then rethrown unchanged to the
                // caller.
                throw;
            }
        }

        /// <summary>
        /// Steps up the node's Parent links and the ParentScope chain together, one level per pass.
        /// For example, with two nesting levels it checks the first parent scope, then the second.
        /// It stops when the name is found, the node has no parent, or the parent is not an
        /// IProcessNode.
        /// </summary>
        private bool IsLocalVariableDefinedInParentChain(IProcessNode node, ParentScopeChain parentScope, IVariableDefinition variableDefinition)
        {
            bool isLocalVariableDefined = false;
            var currentParentScope = parentScope;
            var currentNode = node as INestableNode;
            while (!isLocalVariableDefined && currentNode != null && currentNode.Parent != null && parentScope != null)
            {
                var parentNode = currentNode.Parent as IProcessNode;
                if (parentNode == null)
                {
                    break;
                }
                isLocalVariableDefined = IsLocalVariableDefined(currentParentScope.CurrentScope, variableDefinition);
                if (isLocalVariableDefined)
                {
                    break;
                }

                currentNode = parentNode as INestableNode;
                currentParentScope = currentParentScope.ParentScope;
            }

            return isLocalVariableDefined;
        }

        /// <summary>
        /// Checks the given scope, then each OuterScope in turn until one holds the name or the
        /// chain ends with null.
        /// </summary>
        private bool IsLocalVariableDefined(Scope scope, IVariableDefinition variableDefinition)
        {
            bool isLocalVariableDefined = false;
            var currentScope = scope;
            while (currentScope != null)
            {
                isLocalVariableDefined = IsLocalVariableDefinedInScope(currentScope, variableDefinition);
                if (isLocalVariableDefined)
                {
                    break;
                }

                currentScope = currentScope.OuterScope;
            }

            return isLocalVariableDefined;
        }

        private bool IsLocalVariableDefinedInScope(Scope scope, IVariableDefinition variableDefinition)
        {
            tracker.TryGetValue(scope, out var trackedLocalVariables);
            // Matching uses MemberName only, so two definitions with the same name count as the
            // same variable.
            return trackedLocalVariables.IsNotEmpty() && trackedLocalVariables.Contains(variableDefinition.MemberName);
        }

        /// <summary>
        /// The name set for a scope is created on first use; adding a name that is already present
        /// changes nothing.
        /// </summary>
        private void DefineLocalVariableInScope(Scope scope, IVariableDefinition variableDefinition)
        {
            if (!tracker.TryGetValue(scope, out var trackedLocalVariables))
            {
                trackedLocalVariables = new HashSet<string>();
                tracker.Add(scope, trackedLocalVariables);
            }
            trackedLocalVariables.Add(variableDefinition.MemberName);
        }
    }
}
