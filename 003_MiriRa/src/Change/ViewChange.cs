using Renravel.Common.Identifiers;
using Renravel.Common;
using Renravel.Common.Attribute;
using System.Runtime.CompilerServices;

namespace MiriRa.Change
{
    /// <summary>
    /// A view change keeps only view element node changes, through the container base class, and
    /// adds no members of its own.
    /// </summary>
    public class ViewChange : ViewElementContainerChange
    {
        #region Construction

        /// <summary>Creates an instance of a ViewChange.</summary>
        /// <param name="viewId">The view identifier.</param>
        /// <param name="changeType">The type of change.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewChange(Identifier viewId, ChangeType changeType)
           : base(viewId, changeType)
        {
        }

        #endregion
    }
}
