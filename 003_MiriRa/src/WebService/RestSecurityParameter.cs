/*
 * Links a REST service process to one security definition by its identifier, resolving the
 * definition itself lazily through the owner's service reference. Identity rests only on
 * SecurityDefinitionId: every Equals overload and GetHashCode compare or hash that id alone, so
 * two parameters with the same id but different owners are equal. Changes to the id or owner raise
 * property change notifications for both the changed property and RestSecurityDefinition.
 */
using System;
using System.ComponentModel;
using Renravel.Common;
using Renravel.Common.Identifiers;

namespace MiriRa.WebService
{
    public class RestSecurityParameter : IRestSecurityParameter, IEquatable<IRestSecurityParameter>, INotifyPropertyChanged, IEquatable<RestSecurityParameter>
    {
        private IRestSecurityDefinition restSecurityDefinition;

        private Identifier securityDefinitionId;

        public Identifier SecurityDefinitionId
        {
            get
            {
                return this.securityDefinitionId;
            }

            // Private, so the id is set only by the constructor. An unchanged value returns early
            // and raises no events.
            private set
            {
                if (this.securityDefinitionId == value)
                {
                    return;
                }

                this.securityDefinitionId = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.RestSecurityDefinition)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.SecurityDefinitionId)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IRestSecurityDefinition RestSecurityDefinition
        {
            get
            {
                // The lookup casts Owner to IWebServiceProcessDefinition, so a null owner or one
                // of another type fails here. If the service reference is not a REST one, the "as"
                // cast passes null to the retrieval. The result is cached in the field, and later
                // reads return it without another lookup.
                if (this.restSecurityDefinition == null)
                {
                    var webService = ((IWebServiceProcessDefinition)this.Owner).ServiceReference as IRestServiceReferenceDefinition;
                    this.restSecurityDefinition = RestServiceReferenceDefinitionService.Current
                                                                                       .RetrieveRestSecurityDefinition(webService, this.SecurityDefinitionId);
                }

                return this.restSecurityDefinition;
            }
        }

        private IRestServiceProcessDefinition owner;

        public IRestServiceProcessDefinition Owner
        {
            get
            {
                return this.owner;
            }

            set
            {
                if (object.Equals(this.owner, value))
                {
                    return;
                }

                this.owner = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.RestSecurityDefinition)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Owner)));
            }
        }

        public RestSecurityParameter(Identifier securityDefinitionId, IRestServiceProcessDefinition owner)
        {
            this.SecurityDefinitionId = securityDefinitionId;
            this.Owner = owner;
        }

        /// <summary>
        /// Only the id carries over. The cached definition does not, so the copy resolves it again
        /// through the new owner on first use.
        /// </summary>
        public RestSecurityParameter CopyTo(IRestServiceProcessDefinition newOwner)
        {
            try
            {
                return new RestSecurityParameter(this.SecurityDefinitionId, newOwner);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "copying rest security parameter [{0}] from [{1}]", this, this.Owner);
                throw;
            }
        }

        /// <summary>
        /// Compares this parameter's security definition id with the other provider's own Id.
        /// </summary>
        public bool Equals(IIdentifierProvider other)
        {
            if (other == null)
            {
                return false;
            }

            return object.Equals(this.SecurityDefinitionId, other.Id);
        }

        public bool Equals(IRestSecurityParameter other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return object.Equals(this.SecurityDefinitionId, other.SecurityDefinitionId);
        }

        /// <summary>
        /// Routes through the interface overload, which handles null and same-reference cases.
        /// </summary>
        public bool Equals(RestSecurityParameter other)
        {
            return this.Equals((IRestSecurityParameter)other);
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Requires the exact runtime type, so an instance of a derived class never equals a
            // plain RestSecurityParameter.
            if (other.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((RestSecurityParameter)other);
        }

        public override int GetHashCode()
        {
            // Hashing uses only the id, matching equality; a missing id hashes to 0.
            var result = System.Collections.Generic.EqualityComparer<Identifier>.Default.GetHashCode(this.SecurityDefinitionId);
            return result * 397;
        }

        /// <summary>
        /// Reading the name forces the lazy definition lookup, so ToString can fail when Owner
        /// cannot be resolved.
        /// </summary>
        public override string ToString()
        {
            return this.RestSecurityDefinition.Name;
        }

        /// <summary>
        /// Copies the delegate to a local first, so a handler removed between the null check and
        /// the call does not cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }
    }
}
