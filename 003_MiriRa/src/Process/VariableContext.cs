/*
 * Tracks the variables visible to a process in one definition collection and keeps each local
 * variable only while at least one process node still assigns it. Local variables are registered
 * together with their assigning node. UpdateVariableAssignmentOrigin and
 * RemoveVariableAssignmentOrigin move or drop those registrations, then purge every local whose
 * originator count fell to zero. Input/output variables are replaced in bulk, enum types are
 * mirrored as static read-only system variables when the type service reports newer data, and
 * shortcut variables are derived by walking the members of a view-typed output variable. Each
 * public method logs any exception with a description of the operation and rethrows it.
 */
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;

using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriRa.Process
{
    class VariableContext
    {
        /// <summary>
        /// Exposes the same collection that definitionCollection holds, and
        /// CreateAndRegisterVariable adds shortcuts through it.
        /// </summary>
        public VariableDefinition.IVariableDefinitionCollection VariableDefinitions => definitionCollection;
        private readonly VariableDefinition.VariableDefinitionCollection definitionCollection;
        /// <summary>
        /// The type service timestamp seen at the last enum refresh. It starts at zero, so the
        /// first UpdateAvailableEnumerations call against a positive service timestamp always
        /// refreshes.
        /// </summary>
        private long lastUpdateTimestamp;

        public VariableContext()
        {
            definitionCollection = new VariableDefinition.VariableDefinitionCollection();
        }

        /// <summary>
        /// Lets Clone wrap the collection copy. lastUpdateTimestamp is not carried over, so a
        /// clone's first UpdateAvailableEnumerations rebuilds its enum variables.
        /// </summary>
        private VariableContext(VariableDefinition.VariableDefinitionCollection variableDefinitionCollection)
        {
            definitionCollection = variableDefinitionCollection;
        }

        public IEnumerable<ITypeDefinition> GetDeclarableDataTypes(IOperatingContext operatingContext)
        {
            try
            {
                return TypeDefinitionService.Current.RetrieveDeclarableDataTypes(operatingContext);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting declarable data types");
                throw;
            }
        }

        public object Clone(IOperatingContext operatingContext)
        {
            try
            {
                return new VariableContext((VariableDefinition.VariableDefinitionCollection)definitionCollection.Clone());
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "cloning variable context");
                throw;
            }
        }

        public IVariableDefinition FindVariable(String variableName)
        {
            try
            {
                // FindMember can return members of other kinds. Only Variable members are
                // returned, so a name held by a non-variable member counts as not found here and
                // in VariableExists.
                var member = definitionCollection.Searcher.FindMember(variableName);

                if (member != null && member.MemberType == TypeDefinition.MemberType.Variable)
                    return (MiriRa.TypeDefinition.IVariableDefinition)member;

                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding variable [{0}]", variableName);
                throw;
            }
        }

        public void RegisterLocalVariable(String variableName, ITypeDefinition dataType, IProcessNode assignmentOrigin)
        {
            try
            {
                RegisterVariable(variableName, dataType, assignmentOrigin, VariableDefinition.VariableType.Local);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "registering local variable [{0}] of type [{1}] originating from node [{2}]", variableName, dataType, assignmentOrigin);
                throw;
            }
        }

        public void RegisterVariable(String variableName, ITypeDefinition dataType, IProcessNode assignmentOrigin, VariableDefinition.VariableType variableType)
        {
            try
            {
                // Rejects duplicate names across all variable types. The InvalidOperationException
                // is logged by the catch below and rethrown.
                if (VariableExists(variableName))
                    throw new InvalidOperationException("The variable " + variableName + " already exists.");

                var variableDefinition = new VariableDefinition.VariableDefinition(variableName, dataType, variableType, VariableClassificationType.None, null);

                // Only local variables track their assigning nodes. For every other type the
                // assignmentOrigin argument is ignored.
                if (variableType == VariableDefinition.VariableType.Local)
                    variableDefinition.RegisterAssignmentOrigin(assignmentOrigin);

                definitionCollection.AddVariableDefinition(variableDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "registering [{0}] variable [{1}] of type [{2}] originating from node [{3}] ", variableType, variableName, dataType, assignmentOrigin);
                throw;
            }
        }

        public void RemoveVariableAssignmentOrigin(IProcessNode assignmentOriginator, String variableName)
        {
            try
            {
                // A null name skips the unregistration, but the orphan sweep below still runs.
                if (variableName != null)
                {
                    var variableDefinition = FindVariable(variableName);

                    if (variableDefinition != null && variableDefinition.VariableType == VariableDefinition.VariableType.Local)
                        variableDefinition.UnRegisterAssignmentOrigin(assignmentOriginator);
                }

                // Removes locals left without an assigning node. For example, local "x" assigned
                // by nodes A and B has a count of 2: removing A leaves 1 and x stays, and removing
                // B drops it to 0, so x is undefined here.
                UndefineOrphanedLocalVariables();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "removing node [{0}] as originator of variable [{1}]", assignmentOriginator, variableName);
                throw;
            }
        }

        public Dictionary<String, IVariableDefinition> RetrieveEventProviderVariables()
        {
            try
            {
                // The dictionary is keyed by MemberName, so if two entity-typed definitions share
                // a name, ToDictionary throws an ArgumentException.
                return VariableDefinitions
                    .Where(variableDefinition => variableDefinition.DataType.IsEntity())
                    .ToDictionary(variableDefinition => variableDefinition.MemberName);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving event provider variables");
                throw;
            }
        }

        public List<IVariableDefinition> RetrieveInputOutputVariables()
        {
            try
            {
                return VariableDefinitions
                    .Where(o => o.VariableType == VariableDefinition.VariableType.Input || o.VariableType == VariableDefinition.VariableType.Output || o.VariableType == VariableDefinition.VariableType.InputOutput)
                    .ToList();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving input/output variables");
                throw;
            }
        }

        public void UpdateInputOutputVariables(IEnumerable<IVariableDefinition> variableDefinitions)
        {
            try
            {
                // Clears every alterable input/output variable first, so ones absent from the new
                // set disappear. Non-alterable ones are kept.
                definitionCollection.UndefineVariables(variable => IsInputOutputOrInternal(variable) && variable.CanAlter);

                foreach (var variableDefinition in variableDefinitions)
                {
                    // Null entries are skipped rather than rejected.
                    if (variableDefinition == null) continue;

                    // Throws on the first entry that is not Input, Output or InputOutput. Entries
                    // handled before it are already added by then, and the alterable ones are
                    // already removed.
                    if (!IsInputOutputOrInternal(variableDefinition))
                        throw new ArgumentException("Variable definitions must be input and/or output variables only", "variableDefinitions");

                    // Removes an alterable entry already stored under this id, such as one added
                    // earlier in this loop from a repeated id. A non-alterable entry with the same
                    // id is not removed before the add.
                    if (definitionCollection[variableDefinition.VariableId] != null && definitionCollection[variableDefinition.VariableId].CanAlter)
                        definitionCollection.UndefineVariable(variableDefinition.VariableId);

                    definitionCollection.AddVariableDefinition(variableDefinition);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "updating input/output variables");
                throw;
            }
        }

        public void UpdateVariableAssignmentOrigin(IProcessNode assignmentOriginator, String originalVariableName, String newVariableName, ITypeDefinition dataType)
        {
            try
            {
                if (originalVariableName != null)
                {
                    var variableDefinition = FindVariable(originalVariableName);

                    if (variableDefinition != null && variableDefinition.VariableType == VariableDefinition.VariableType.Local)
                        variableDefinition.UnRegisterAssignmentOrigin(assignmentOriginator);
                }

                // If the new name exists as a local, this node becomes one more originator. If it
                // exists with another type, nothing is registered. If it is missing and carries no
                // constant or enum qualifier, a new local of dataType is created with this node as
                // its origin.
                var newVariableDefinition = FindVariable(newVariableName);
                if (newVariableDefinition != null)
                {
                    if (newVariableDefinition.VariableType == VariableDefinition.VariableType.Local)
                        newVariableDefinition.RegisterAssignmentOrigin(assignmentOriginator);
                }
                else if (!IsConstantOrEnum(newVariableName))
                    RegisterLocalVariable(newVariableName, dataType, assignmentOriginator);

                // Drops the old variable if this node was its last originator. For example, a node
                // retargeted from "a" to "b" takes a's count from 1 to 0, so "a" is removed here
                // while "b" stays registered. When both names are equal, the unregister and
                // re-register cancel out.
                UndefineOrphanedLocalVariables();
            }
            catch (Exception exception)
            {
                var message = String.Format("updating assignment origin of variable {0} with new name {1} and type [{2}] originating from node [{3}].", originalVariableName, newVariableName, dataType, assignmentOriginator);
                ExceptionLogger.LogException(exception, message);
                throw;
            }
        }

        public Boolean VariableExists(String name)
        {
            try
            {
                // Short-circuits before FindVariable for names that IsNullOrEmpty flags.
                if (name.IsNullOrEmpty())
                    return false;

                return FindVariable(name) != null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining whether variable [{0}] exists", name);
                throw;
            }
        }

        public void UnRegisterVariable(String variableName)
        {
            try
            {
                // Removes by name directly, without checking the variable type or the remaining
                // assignment origins.
                definitionCollection.UndefineVariable(variableName);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "unregistering variable [{0}]", variableName);
                throw;
            }
        }

        public void UpdateAvailableEnumerations(IOperatingContext operatingContext)
        {
            try
            {
                // Skips the whole rebuild unless the type service has changed since the last
                // refresh.
                if (lastUpdateTimestamp < TypeDefinitionService.Current.LastUpdateTimestamp)
                {
                    // Recorded before the rebuild, so if the rebuild throws, later calls will not
                    // retry until the service timestamp advances again.
                    lastUpdateTimestamp = TypeDefinitionService.Current.LastUpdateTimestamp;

                    // Clears the previously mirrored enum variables so that removed enum types
                    // vanish and re-added ones are not defined twice.
                    definitionCollection.UndefineVariables(definition => definition.IsStatic && definition.VariableType == VariableDefinition.VariableType.System && definition.IsReadOnly);

                    // Only enum types that cannot be declared as variables are mirrored. ToList
                    // materializes the query before the collection is modified.
                    var typeDefinitionList = TypeDefinitionService.Current.FindTypeDefinitions(typeDefinition => typeDefinition.IsEnum() && !typeDefinition.IsDeclarable, operatingContext).ToList();

                    foreach (var typeDefinition in typeDefinitionList)
                    {
                        // Each enum type becomes a variable named by its FriendlyName, so
                        // expressions can refer to the type through that name.
                        definitionCollection.DefineVariable(typeDefinition.FriendlyName, typeDefinition, VariableDefinition.VariableType.System, VariableClassificationType.ReadOnly | VariableClassificationType.Static);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "updating available enumerations");
                throw;
            }
        }

        public void GenerateShortcutVariables()
        {
            try
            {
                // Shortcuts are rebuilt from scratch on each call, so stale ones from an earlier
                // output type do not survive.
                definitionCollection.UndefineVariables(variable => variable.VariableType == VariableDefinition.VariableType.Shortcut);

                // Only the first Output or InputOutput variable whose type is classified as View
                // or ViewElementPack is used. Any further view outputs get no shortcuts.
                var outputVariable = RetrieveInputOutputVariables()
                    .Where(variable => variable.VariableType == VariableDefinition.VariableType.Output || variable.VariableType == VariableDefinition.VariableType.InputOutput)
                    .FirstOrDefault(variable => variable.DataType.Classification.HasAnyFlag(TypeDefinitionClassification.View, TypeDefinitionClassification.ViewElementPack));

                if (outputVariable == null) return;

                // The stack holds the access path from the output variable down to the member
                // being visited. Each shortcut stores a clone of that path.
                var stack = new Stack<IVariableDefinition>();
                stack.Push(outputVariable);
                CreateAndRegisterVariable(outputVariable.DataType, stack);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "generating shortcut variables");
                throw;
            }
        }

        /// <summary>
        /// Returns true only for Input, Output and InputOutput variables.
        /// </summary>
        private static Boolean IsInputOutputOrInternal(IVariableDefinition o) => o.VariableType == VariableDefinition.VariableType.Input || o.VariableType == VariableDefinition.VariableType.Output || o.VariableType == VariableDefinition.VariableType.InputOutput;

        private void UndefineOrphanedLocalVariables()
        {
            definitionCollection.UndefineVariables(variableDefinition => variableDefinition.VariableType == VariableDefinition.VariableType.Local && variableDefinition.OriginatorReferenceCount == 0);
        }

        /// <summary>
        /// Depth-first walk over the members of member-container types. Types that are not
        /// containers end the recursion.
        /// </summary>
        private void CreateAndRegisterVariable(ITypeDefinition dataType, Stack<IVariableDefinition> variableStack)
        {
            var memberContainer = dataType as ITypeMemberContainer;
            if (memberContainer != null)
            {
                foreach (IBasicVariableDefinition member in memberContainer.Members)
                {
                    // Only members whose type classification matches the view element or view
                    // element pack combinations become shortcuts or are descended into.
                    if (member.DataType.Classification.HasAnyFlag(TypeDefinitionClassification.ViewElement | TypeDefinitionClassification.Dynamic,
                        TypeDefinitionClassification.ViewElementPack | TypeDefinitionClassification.Dynamic))
                    {
                        // A name already in use, whether by a shortcut or by any other variable,
                        // keeps its existing definition, so the first member found under a name
                        // wins.
                        if (VariableDefinitions[member.MemberName] == null)
                        {
                            VariableDefinitions.AddVariableDefinition(new VariableDefinition.ShortcutVariableDefinition(member.MemberName, member.DataType, VariableDefinition.VariableType.Shortcut, variableStack.Clone()));
                        }

                        // Descends only into types not excluded from IntelliSense. Push and Pop
                        // keep the stack equal to the path at the current depth. For example,
                        // output V with member Panel holding Button gives Panel the path [V] and
                        // Button the path [V, Panel].
                        if (!member.DataType.Classification.HasFlag(TypeDefinitionClassification.ExcludedFromIntelliSense))
                        {
                            variableStack.Push((IVariableDefinition)member);
                            CreateAndRegisterVariable(member.DataType, variableStack);
                            variableStack.Pop();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Names containing either qualifier are treated as constant or enum references, so
        /// UpdateVariableAssignmentOrigin does not create a local for them.
        /// </summary>
        private Boolean IsConstantOrEnum(String o)
        {
            return o.Contains(VariableDefinition.VariableConstants.Qualifier) || o.Contains(VariableDefinition.VariableConstants.EnumQualifier);
        }
    }
}
