/*
 * Groups the parameter-level changes that belong to one service process change and gives filtered
 * views of them by change type and by which attribute changed. The items live in the inherited
 * ChangeItems collection. ParameterChanges picks out the ServiceParameterChange entries, and the
 * four Get methods filter that sequence further. Add and Remove pass items to the inherited
 * AddChangeItem and RemoveChangeItem. Each public method logs any exception together with the ids
 * involved and rethrows it.
 */
using Renravel.Common.Identifiers;
using System.Collections.Generic;
using System.Linq;
using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using System.Runtime.CompilerServices;

namespace MiriRa.Change
{
    public class ServiceProcessChange : ModelChange
    {
        #region Properties

        /// <summary>
        /// OfType drops items of other types and null entries. The sequence is lazy and reads
        /// ChangeItems again on every enumeration, so additions and removals made later still show
        /// up.
        /// </summary>
        public IEnumerable<ServiceParameterChange> ParameterChanges
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return ChangeItems.OfType<ServiceParameterChange>();
            }
        }

        #endregion

        #region Construction

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ServiceProcessChange(Identifier serviceProcessId, ChangeType changeType)
           : base(serviceProcessId, changeType)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Keeps only Update changes that carry a Name attribute change. For example, an update
        /// that changed only DataType is left out, and Delete changes never appear.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<ServiceParameterChange> GetParameterNameUpdateChanges()
        {
            try
            {
                // Where is deferred, so this try covers only building the query. An exception
                // thrown by the predicate surfaces later, when the caller enumerates, outside this
                // handler.
                return ParameterChanges.Where(
                    parameterChange => parameterChange.ChangeType == ChangeType.Update &&
                        parameterChange.GetAttributeChange(ServiceParameterAttributeChangeIdType.Name) != null);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                    "getting parameter changes containing [{0}] updates for process change [{1}]", AttributeChangeIdType.Name, Id);
                // A bare throw rethrows the original exception with its stack trace, so callers
                // see the real failure point after it has been logged.
                throw;
            }
        }

        /// <summary>
        /// Same filter as the name version but keyed on DataType. A parameter update that changed
        /// both name and type shows up in both results.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<ServiceParameterChange> GetParameterTypeUpdateChanges()
        {
            try
            {
                return ParameterChanges.Where(
                    parameterChange => parameterChange.ChangeType == ChangeType.Update &&
                        parameterChange.GetAttributeChange(ServiceParameterAttributeChangeIdType.DataType) != null);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                    "getting parameter changes containing [{0}] updates for process change [{1}]", AttributeChangeIdType.DataType, Id);
                throw;
            }
        }

        /// <summary>
        /// Selects by change type alone; no attribute change is checked for deletions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<ServiceParameterChange> GetParameterDeleteChanges()
        {
            try
            {
                return ParameterChanges.Where(parameterChange => parameterChange.ChangeType == ChangeType.Delete);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                    "getting delete parameter changes containing [{0}] updates for service process change [{1}]",
                       AttributeChangeIdType.Name, Id);
                throw;
            }
        }

        /// <summary>
        /// Returns every Update change whatever its attributes, so it holds every item of both the
        /// name and type results.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<ServiceParameterChange> GetParameterUpdateChanges()
        {
            try
            {
                return ParameterChanges.Where(parameterChange => parameterChange.ChangeType == ChangeType.Update);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                    "getting update parameter changes containing [{0}] updates for service process change [{1}]",
                       AttributeChangeIdType.Name, Id);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddParameterChange([NotNull] ServiceParameterChange parameterChange)
        {
            try
            {
                // All checks and storage of the item take place in the inherited AddChangeItem.
                AddChangeItem(parameterChange);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                    "adding parameter change [{0}] for service process change [{1}]", parameterChange.Id, Id);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveParameterChange([NotNull] ServiceParameterChange parameterChange)
        {
            try
            {
                // Removal goes through the inherited RemoveChangeItem, so whatever that method
                // does for an item that was never added happens here too.
                RemoveChangeItem(parameterChange);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                    "removing parameter change [{0}] from service process change [{1}]", parameterChange.Id, Id);
                throw;
            }
        }

        #endregion
    }
}
