/*
 * A model change for a container of view elements that collects node-level changes, and the base
 * class of ViewChange. AddViewElementNodeChange passes each ViewElementNodeChange to the inherited
 * AddChangeItem. Any failure is logged with the node and container ids and then rethrown
 * unchanged.
 */
using System;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.View;
using Renravel.Common.Attribute;

namespace MiriRa.Change
{
    public class ViewElementContainerChange : ModelChange
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewElementContainerChange([NotNull] Identifier viewId, ChangeType changeType)
            : base(viewId, changeType)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddViewElementNodeChange([NotNull] ViewElementNodeChange nodeChange)
        {
            try
            {
                AddChangeItem(nodeChange);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                    "adding view element node change [{0}] for view change [{1}]", nodeChange.Id, Id);
                throw;
            }
        }
    }
}
