/*
 * Records a change to a process and holds its parameter changes in the inherited ChangeItems list.
 * The query methods filter ParameterChanges by change type and, for updates, by which attribute
 * change a parameter change contains, found through ParameterChange.GetAttributeChange. Each
 * returns a deferred LINQ sequence, so the filter runs when the caller enumerates it and sees the
 * items present at that moment. Add and remove wrap the base methods, log failures with both
 * identifiers and rethrow.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.Process;
using System;
using System.Collections.Generic;
using System.Linq;


namespace MiriRa.Change
{
    /// <summary>
    /// A process change records a change to a process in an environment.
    /// 
    /// <para>Parameter changes are contained within process changes.</para>
    /// </summary>
    public class ProcessChange : ModelChange
    {
        /// <summary>
        /// Reads the inherited item list on every access and keeps only ParameterChange items, so
        /// other item types stored through the base are skipped.
        /// </summary>
        public IEnumerable<ParameterChange> ParameterChanges => ChangeItems.OfType<ParameterChange>();

        public ProcessChange(Identifier processId, ChangeType changeType) : base(processId, changeType) { }

        public IEnumerable<ParameterChange> GetParameterNameUpdateChanges()
        {
            try
            {
                // A parameter change qualifies only when it is an Update and holds an attribute
                // change whose Id.Value equals the text of VariableName; a Delete carrying such an
                // attribute is left out. A parameter change holding both name and data type
                // changes appears both here and in the type query.
                return ParameterChanges.Where(parameterChange => parameterChange.ChangeType == ChangeType.Update && parameterChange.GetAttributeChange(ParameterAttributeChangeIdType.VariableName) != null);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting parameter changes containing [{0}] updates for process change [{1}]", AttributeChangeIdType.Name, Id);
                throw;
            }
        }

        public IEnumerable<ParameterChange> GetParameterTypeUpdateChanges()
        {
            try
            {
                // Same filter keyed on the DataType attribute, matched by the enum member's name
                // as text.
                return ParameterChanges.Where(parameterChange => parameterChange.ChangeType == ChangeType.Update && parameterChange.GetAttributeChange(ParameterAttributeChangeIdType.DataType) != null);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting parameter changes containing [{0}] updates for process change [{1}]", AttributeChangeIdType.DataType, Id);
                throw;
            }
        }

        public IEnumerable<ParameterChange> GetParameterVariableTypeUpdateChanges()
        {
            try
            {
                // Same filter keyed on the VariableType attribute.
                return ParameterChanges.Where(parameterChange => parameterChange.ChangeType == ChangeType.Update && parameterChange.GetAttributeChange(ParameterAttributeChangeIdType.VariableType) != null);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting parameter changes containing [{0}] updates for process change [{1}]", ParameterAttributeChangeIdType.VariableType, Id);
                throw;
            }
        }

        public IEnumerable<ParameterChange> GetParameterDeleteChanges()
        {
            try
            {
                // Selects deletions by change type alone, with no attribute check, so a deleted
                // parameter is listed even when it has no attribute changes.
                return ParameterChanges.Where(parameterChange => parameterChange.ChangeType == ChangeType.Delete);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting delete parameter changes containing [{0}] updates for process change [{1}]", AttributeChangeIdType.Name, Id);
                throw;
            }
        }

        #region Add / Remove methods

        /// <summary>
        /// Adds a new parameter change to the process change's collection of parameter changes.
        /// </summary>
        public void AddParameterChange(ParameterChange parameterChange)
        {
            try
            {
                AddChangeItem(parameterChange);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "adding parameter change [{0}] for process change [{1}]", parameterChange.Id, Id);
                throw;
            }
        }

        /// <summary>
        /// Removes a given parameter change from the process change's collection of parameter changes.
        /// </summary>
        public void RemoveParameterChange(ParameterChange parameterChange)
        {
            try
            {
                RemoveChangeItem(parameterChange);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "removing parameter change [{0}] from process change [{1}]", parameterChange.Id, Id);
                throw;
            }
        }

        #endregion
    }
}
