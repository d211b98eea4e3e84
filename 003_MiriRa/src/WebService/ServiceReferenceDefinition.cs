using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.TypeDefinition;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace MiriRa.WebService
{
    /// <summary>
    /// Represents a programmatic definition of a service reference.
    /// </summary>
    public abstract class ServiceReferenceDefinition
        : ModelDefinition<IServiceReferenceDefinition>,
          IServiceReferenceDefinition
    {
        #region Fields

        private ServiceReferenceType m_ReferenceType;
        private ServiceAddressCollection m_ServiceAddresses;

        #endregion //Fields

        #region Properties

        /// <summary>
        /// Gets or sets the service addresses.
        /// </summary>
        /// <value>The service addresses.</value>
        public ServiceAddressCollection ServiceAddresses
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_ServiceAddresses;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Assigning the same collection, or one Equals treats as equal, returns early and
                // raises no change notification.
                if (Equals(m_ServiceAddresses, value))
                    return;

                m_ServiceAddresses = value;
                OnPropertyChanged(PropertyNames.ServiceAddresses);
            }
        }

        /// <summary>
        /// Gets or sets the type of the reference.
        /// </summary>
        /// <value>The type of the reference.</value>
        public ServiceReferenceType ReferenceType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_ReferenceType;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // An unchanged value returns before the guard, so reassigning the current type
                // never reaches the state check.
                if (m_ReferenceType == value)
                    return;

                Guard.State(IsImmutable, "Cannot modify an immutable object.");

                m_ReferenceType = value;
                OnPropertyChanged(PropertyNames.ReferenceType);
            }
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        public NamespaceInfo PropertyNamespace
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A new namespace object built from Id is returned on every read.
                return new DynamicModelQualifiedNamespaceInfo(
                    Id);
            }
        }
        #endregion //Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceReferenceDefinition"/> class.
        /// </summary>
        /// <param name="name">The name of this instance.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="referenceType">Type of the reference.</param>
        /// <param name="libraryDco">The library in which this object resides.</param>
        /// <param name="namespaceInfo">The name of the namespace in which this instance exists.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ServiceReferenceDefinition(
            string name,
            Identifier identifier,
            ServiceReferenceType referenceType,
            LibraryDco libraryDco,
            NamespaceInfo namespaceInfo)
            : base(
                name,
                identifier,
                libraryDco,
                namespaceInfo)
        {
            // The assignments go through the setters, so change notifications are raised during
            // construction. ServiceAddresses starts as an empty collection, not null.
            ReferenceType = referenceType;
            ServiceAddresses = new ServiceAddressCollection();
        }
        #endregion //Constructors

        #region Methods

        /// <summary>
        /// Updates this instance using the specified model definition.
        /// </summary>
        /// <param name="sourceModelDefinition">The model definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void PerformModelSpecificUpdateFrom(
            IServiceReferenceDefinition sourceModelDefinition,
            IOperatingContext operatingContext)
        {
            // The source's collection object itself is assigned, not a copy. Later edits through
            // either definition show up in both.
            ServiceAddresses = sourceModelDefinition.ServiceAddresses;
        }
        #endregion //Methods
    }
}
