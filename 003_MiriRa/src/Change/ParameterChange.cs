using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.Process;
using System;
using System.Collections.Generic;
using System.Linq;


namespace MiriRa.Change
{
    /// <summary>
    /// A parameter change records a change to an input or output parameter of a process.
    /// 
    /// <para>Parameter changes are contained within <see cref="ProcessChange"/> instances.</para>
    /// </summary>
    public class ParameterChange : ChangeContainer
    {
        public IEnumerable<ParameterAttributeChange> AttributeChanges => ChangeItems.OfType<ParameterAttributeChange>();

        public ParameterChange(Identifier parameterId, ChangeType changeType) : base(parameterId, changeType) { }

        public ParameterAttributeChange GetAttributeChange(ParameterAttributeChangeIdType attributeChangeIdType)
        {
            try
            {
                // Attribute changes are keyed by the enum member name, so an attribute change's id
                // must equal that name for this lookup to find it. Returns null when absent.
                return AttributeChanges.FirstOrDefault(attributeChange => attributeChange.Id.Value == attributeChangeIdType.ToString());
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting the [{0}] attribute change", attributeChangeIdType);
                throw;
            }
        }

        #region Add / Remove methods

        /// <summary>
        /// Adds a new attribute change to the parameter change's collection of attribute changes.
        /// 
        /// <para>Attribute changes record a change to a parameter's attributes such as its data type or variable type.</para>
        /// </summary>
        public void AddAttributeChange(ParameterAttributeChange attributeChange)
        {
            try
            {
                // Adding goes through the shared container; any failure is logged with both ids
                // and rethrown.
                AddChangeItem(attributeChange);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "adding attribute change [{0}] for parameter change [{1}]", attributeChange.Id, Id);
                throw;
            }
        }

        /// <summary>
        /// Removes a given attribute change from the parameter change's collection of attribute changes.
        /// </summary>
        public void RemoveAttributeChange(ParameterAttributeChange attributeChange)
        {
            try
            {
                RemoveChangeItem(attributeChange);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "removing attribute change [{0}] from parameter change [{1}]", attributeChange.Id, Id);
                throw;
            }
        }

        #endregion
    }
}
