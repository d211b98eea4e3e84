using System;
using System.Collections.Generic;
using System.Linq;

using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.Change;

namespace MiriRa.View
{
    /// <summary>
    /// Represents a change for a view element node.
    /// </summary>
    public class ViewElementNodeChange
        : ChangeContainer
    {
        #region Construction and Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewElementNodeChange"/> class with the specified view element node id and change type.
        /// </summary>
        /// <param name="nodeId">The <see cref="Identifier"/> representing the node id.</param>
        /// <param name="changeType">The <see cref="ChangeType"/> representing the change type.</param>
        public ViewElementNodeChange(Identifier nodeId, ChangeType changeType) 
            : base(nodeId, changeType) { }

        #endregion
        #region Public Methods

        /// <summary>
        /// Adds the specified <see cref="ViewElementNodeAttributeChange"/> as a tracked change.
        /// </summary>
        /// <param name="attributeChange">The attribute <see cref="ViewElementNodeAttributeChange"/>.</param>
        public void AddAttributeChange(ViewElementNodeAttributeChange attributeChange)
        {
            try
            {
                // The item is stored through the container, so AttributeChanges will list it from
                // then on.
                AddChangeItem(attributeChange);
            }
            catch (Exception e)
            {
                // The failure is logged with both the attribute and node ids for context, then
                // rethrown unchanged so callers still see the original exception.
                ExceptionLogger.LogException(e, "adding the [{0}] attribute change to view change [{1}]", attributeChange.Id, Id);
                throw;
            }
        }

        /// <summary>
        /// Gets the <see cref="ViewElementNodeAttributeChange"/> represented by the specified attribute id.
        /// </summary>
        /// <param name="attributeChangeIdType">The attribute <see cref="ViewElementNodeAttributeChangeIdType"/>.</param>
        /// <returns>The attribute <see cref="ViewElementNodeAttributeChange"/> represented by the specified attribute idtype.</returns>
        public ViewElementNodeAttributeChange GetAttributeChange(ViewElementNodeAttributeChangeIdType attributeChangeIdType)
        {
            try
            {
                // Matches on the string form of the enum value against the id value; returns null
                // when no attribute change with that id has been added.
                return AttributeChanges.FirstOrDefault(attributeChange => attributeChange.Id.Value == attributeChangeIdType.ToString());
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting the [{0}] attribute change for view change [{1}]", attributeChangeIdType, Id);
                throw;
            }
        }

        /// <summary>
        /// Gets the attribute changes associated with this view element.
        /// </summary>
        /// <returns>An <see cref="IEnumerable{T}"/> of <see cref="ViewElementNodeAttributeChange"/>.</returns>
        public IEnumerable<ViewElementNodeAttributeChange> AttributeChanges
        {
            // Filters the shared change items by type, so other kinds of items held by the
            // container are skipped; the result is re-evaluated on each enumeration.
            get { return ChangeItems.OfType<ViewElementNodeAttributeChange>(); }
        }

        #endregion
    }
}
