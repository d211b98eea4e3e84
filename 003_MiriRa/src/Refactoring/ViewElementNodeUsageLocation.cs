using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.View;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Defines an implementation of <see cref="UsageLocation{TLocation}" /> that wraps a view element node.
    /// </summary>
    public class ViewElementNodeUsageLocation : UsageLocation<ViewElementDiagramNode>
    {
        #region Public Properties

        /// <summary>
        /// Gets a reference to the model definition instance that owns this usage location.
        /// </summary>
        public override IModelDefinition ModelDefinition
        {
            // The owning model definition is taken from the wrapped node itself, so it follows the
            // node if the node moves to another owner.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Location.OwnerModelDefinition; }
        }

        /// <summary>
        /// Gets the display name of the usage location which is suitable for display to the user.
        /// </summary>
        public override string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Location.Name; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewElementNodeUsageLocation" /> class.
        /// </summary>
        /// <param name="location">The location.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewElementNodeUsageLocation(ViewElementDiagramNode location) : base(UsageLocationType.ViewElementNode, location)
        {
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Accepts a usage location visitor.
        /// </summary>
        /// <param name="usageLocationVisitor">The visitor to accept.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Accept(IUsageLocationVisitor usageLocationVisitor)
        {
            // Failures are logged with this location's description and then rethrown unchanged, so
            // callers still see the original exception.
            try
            {
                usageLocationVisitor.Visit(this);
            } catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // This extends the base text with the node name, which comes from the non-null
            // Location guaranteed by the base constructor.
            return string.Format("{0}, DisplayName: {1}", base.ToString(), DisplayName);
        }
        #endregion
    }
}
