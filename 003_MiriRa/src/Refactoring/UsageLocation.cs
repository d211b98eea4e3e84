using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Common;
using System.Runtime.CompilerServices;

namespace MiriRa.Refactoring
{
    #region Public Abstract Classes

    /// <summary>
    /// Defines the base class for all usage locations.
    /// </summary>
    /// <typeparam name="TLocation">The location class to which this instance applies.</typeparam>
    public abstract class UsageLocation<TLocation> : IUsageLocation<TLocation>, IUsageLocation where TLocation : class
    {
        #region Public Abstract Properties

        /// <summary>
        /// Gets a reference to the model definition instance that owns this usage location.
        /// </summary>
        public abstract IModelDefinition ModelDefinition { get; }

        /// <summary>
        /// Gets the display name of the usage location which is suitable for display to the user.
        /// </summary>
        public abstract string DisplayName { get; }
        #endregion

        #region Public Abstract Methods

        /// <summary>
        /// Accepts a usage location visitor.
        /// </summary>
        /// <param name="usageLocationVisitor">The visitor to accept.</param>
        public abstract void Accept(IUsageLocationVisitor usageLocationVisitor);
        #endregion

        #region Public Virtual Properties

        /// <summary>
        /// Gets the model definition resource that owns the model definition this usage location belongs to.
        /// </summary>
        public virtual IModelDefinitionResource ModelDefinitionResource
        {
            // The base returns null, so callers must handle a location with no owning resource
            // unless a derived class overrides this.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the location instance.
        /// </summary>
        public TLocation Location { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Gets the location type.
        /// </summary>
        public UsageLocationType LocationType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Gets the location instance.
        /// </summary>
        object IUsageLocation.Location
        {
            // The non-generic interface exposes the same instance as the typed property, boxed as
            // object.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Location; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UsageLocation{TLocation}" /> class.
        /// </summary>
        /// <param name="locationType">The location type.</param>
        /// <param name="location">The location.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected UsageLocation(UsageLocationType locationType, [NotNull] TLocation location)
        {
            // A null location is rejected here, so derived classes can dereference Location in
            // their property getters without checking it.
            Guard.NullArgument(location, "location");

            // Both values are set only here through private setters, so a usage location never
            // changes what it points at after construction.
            LocationType = locationType;
            Location = location;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // This reads the abstract ModelDefinition, so a derived getter that throws will also
            // make ToString throw.
            return string.Format("LocationType: {0}, Location: {1}, ModelDefinition: {2}", LocationType, Location, ModelDefinition);
        }
        #endregion
    }
    #endregion
}
