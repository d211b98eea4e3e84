namespace MiriRa.WebService
{
    using Renravel.Common;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using Common;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using Interface;
    using TypeDefinition;

    /// <summary>
    /// Manages a collection of <see cref="SoapServiceProcessParameter"/>.
    /// </summary>
    public class SoapServiceProcessParameterCollection : IProcessParameterCollection<SoapServiceProcessParameter>
    {
        /// <summary>
        /// The collection checks that every added parameter refers to this owner.
        /// </summary>
        private readonly ISoapServiceProcessDefinition owner;
        private readonly IList<SoapServiceProcessParameter> collection;
        private bool isImmutable;

        /// <summary>
        /// Initializes a new instance of the <see cref="SoapServiceProcessParameterCollection"/> class.
        /// </summary>
        /// <param name="ownerSoapServiceProcess">The owning soap service process.</param>
        public SoapServiceProcessParameterCollection(ISoapServiceProcessDefinition ownerSoapServiceProcess)
        {
            owner = ownerSoapServiceProcess;
            collection = new List<SoapServiceProcessParameter>();
        }

        /// <summary>
        /// Occurs when the collection changes.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        ///<summary>
        /// Gets a value indicating whether this instance is immutable.
        ///</summary>
        public bool IsImmutable
        {
            get
            {
                return isImmutable;
            }
            set
            {
                // Locking or unlocking the collection also applies to every parameter it holds
                // right now. Unlocking the collection therefore unlocks all of them.
                isImmutable = value;

                // Parameters added later do not get this lock, but Add is blocked while the
                // collection is locked.
                foreach (var serviceParameter in collection)
                {
                    serviceParameter.IsImmutable = isImmutable;
                }
            }
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>Collection enumerator.</returns>
        public IEnumerator<SoapServiceProcessParameter> GetEnumerator()
        {
            return collection.GetEnumerator();
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>Collection enumerator.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Adds an instance of <see cref="SoapServiceProcessParameter"/>.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void Add(SoapServiceProcessParameter parameter)
        {
            try
            {
                // Checks run in a fixed order: the lock first, then the owner, and only then any
                // change to the list. A rejected call leaves the list untouched and raises no
                // event.
                Guard.State(IsImmutable, "Cannot modify an immutable collection.");
                // The parameter must already point at this collection's owner, because Add never
                // reassigns Owner.
                Guard.State(!Equals(parameter.Owner, owner), "Invalid owner.");
                // Equals here is the static object.Equals. The class does not override
                // Equals(object), so this matches only the same instance, not the same Id. It
                // keeps an instance from being listed twice.
                var replacedParameters = collection.Where(currentParameter => Equals(currentParameter, parameter)).ToList();
                collection.RemoveWhere(currentParameter => Equals(currentParameter, parameter));

                // When an entry is replaced, a Remove event for it is raised before the Add event.
                if (replacedParameters.Any())
                {
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                        NotifyCollectionChangedAction.Remove,
                        replacedParameters));
                }

                collection.Add(parameter);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Add,
                    parameter));
            }
            catch (Exception exception)
            {
                exception.LogException("adding SoapServiceProcessParameter[{0}]", parameter);
                throw;
            }
        }

        /// <summary>
        /// Removes the parameter from the collection.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void Remove(SoapServiceProcessParameter parameter)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable collection.");

                // Removing a parameter that is not in the list still raises a Remove event for it.
                collection.Remove(parameter);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Remove,
                    new[] { parameter }));
            }
            catch (Exception exception)
            {
                exception.LogException("removing SoapServiceProcessParameter[{0}]", parameter);
                throw;
            }
        }

        /// <summary>
        /// Adds a new parameter.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="contractName">Name of the contract.</param>
        /// <param name="contractType">Type of the contract.</param>
        /// <param name="dataType">The data type.</param>
        /// <param name="parameterDefinitionIdentifier">The parameter's definition identifier.</param>
        /// <param name="classification">The parameter's classification as a variable.</param>
        /// <returns>A new <see cref="SoapServiceProcessParameter"/>.</returns>
        public SoapServiceProcessParameter Add(
            string name,
            string contractName,
            string contractType,
            ITypeDefinition dataType,
            Identifier parameterDefinitionIdentifier,
            VariableClassificationType classification = VariableClassificationType.None)
        {
            try
            {
                // Owner is checked first because the new parameter is built with it, and the inner
                // Add compares against it.
                Guard.Null(owner, "Owner is not present");
                Guard.State(IsImmutable, "Cannot modify an immutable view element.");
                // The parameter is built with this collection's owner, so the owner check in Add
                // always passes for it.
                var parameter = new SoapServiceProcessParameter(owner, name, contractName, contractType, dataType, parameterDefinitionIdentifier, classification);
                // The inner Add repeats the lock check and logs any failure. A failure here is
                // therefore logged twice, once at each level.
                Add(parameter);
                return parameter;
            }
            catch (Exception exception)
            {
                exception.LogException("adding parameter named [{0}]", name);
                throw;
            }
        }

        /// <summary>
        /// Removes the parameters which matches the specified predicate.
        /// </summary>
        /// <param name="predicate">The predicate.</param>
        public void RemoveWhere(Func<SoapServiceProcessParameter, bool> predicate)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable entity.");

                // Matching items are copied before removal, because once they are removed they can
                // no longer be listed for the event. The predicate runs once for each pass.
                var removedItems = collection.Where(predicate).ToList();
                collection.RemoveWhere(predicate);
                // The event is raised even when nothing matched. In that case it carries an empty
                // list.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Remove,
                    removedItems));
            }
            catch (Exception exception)
            {
                exception.LogException("removing parameters matching the specified criteria from soapService process [{0}]", owner);
                throw;
            }
        }

        /// <summary>
        /// Removes all parameters.
        /// </summary>
        public void RemoveAll()
        {
            try
            {
                // An empty collection skips the lock check and raises no event, so RemoveAll on an
                // empty locked collection succeeds.
                if (collection.Any())
                {
                    Guard.State(IsImmutable, "Cannot modify an immutable collection.");

                    // The items are copied before Clear so the event can report what was removed.
                    var result = collection.ToList();
                    collection.Clear();
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                        NotifyCollectionChangedAction.Remove,
                        result));
                }
            }
            catch (Exception exception)
            {
                exception.LogException("clearing parameters");
                throw;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:CollectionChanged" /> event.
        /// </summary>
        /// <param name="eventArgs">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
        {
            // The handler is copied to a local first, so a subscriber removed on another thread
            // cannot make it null between the check and the call.
            var collectionChanged = CollectionChanged;

            if (collectionChanged != null)
            {
                collectionChanged(this, eventArgs);
            }
        }
    }
}
