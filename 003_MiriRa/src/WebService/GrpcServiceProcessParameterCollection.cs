using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriRa.WebService
{
    /// <summary>
    /// A collection which holds gRPC service process parameters.
    /// </summary>
    public class GrpcServiceProcessParameterCollection : Interface.IProcessParameterCollection<GrpcServiceProcessParameter>, System.Collections.Specialized.INotifyCollectionChanged
    {
        /// <summary>
        /// The owning grpc service process definition
        /// </summary>
        private readonly IGrpcServiceProcessDefinition ownerServiceProcess;

        /// <summary>
        /// The parameter list
        /// </summary>
        private readonly System.Collections.Generic.IList<GrpcServiceProcessParameter> parameters;

        /// <summary>
        /// Is Completely Readonly
        /// </summary>
        private bool isImmutable;

        /// <summary>
        /// Initializes a new instance of the <see cref="GrpcServiceProcessParameterCollection" /> class.
        /// </summary>
        /// <param name="ownerGrpcServiceProcess">The owner definition.</param>
        public GrpcServiceProcessParameterCollection(IGrpcServiceProcessDefinition ownerGrpcServiceProcess)
        {
            // The owner is fixed for the collection's lifetime, and Add compares every incoming
            // parameter's owner against it.
            this.ownerServiceProcess = ownerGrpcServiceProcess;
            this.parameters = new System.Collections.Generic.List<GrpcServiceProcessParameter>();
        }

        /// <summary>
        /// Occurs when a change on the collection has occurred.
        /// </summary>
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Gets or sets a value indicating whether whole collection is marked as completely Readonly.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is completely Readonly; otherwise, <c>false</c>.
        /// </value>
        public bool IsImmutable
        {
            get => this.isImmutable;
            set
            {
                // Only the parameters present at this moment receive the flag. A parameter added
                // afterwards keeps its own IsImmutable value.
                this.isImmutable = value;

                foreach (var param in this.parameters)
                {
                    param.IsImmutable = this.isImmutable;
                }
            }
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>An enumerator for the collection.</returns>
        public IEnumerator<GrpcServiceProcessParameter> GetEnumerator()
        {
            return this.parameters.GetEnumerator();
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>An enumerator for the collection.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Adds the specified inputParameter definition.
        /// </summary>
        /// <param name="parameter">The inputParameter definition.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.LayoutRules", "SA1501:Statement should not be on a single line", Justification = "Reviewed. Suppression is OK here.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1119:StatementMustNotUseUnnecessaryParenthesis", Justification = "Reviewed. Suppression is OK here.")]
        public void Add(GrpcServiceProcessParameter parameter)
        {
            try
            {
                // Both guards run before the list is touched, so a failed check leaves the
                // contents and the listeners unchanged.
                Renravel.Common.Utility.Guard.State(this.IsImmutable, () => "Cannot modify an immutable collection.");
                Renravel.Common.Utility.Guard.State(!object.Equals(parameter.Owner, this.ownerServiceProcess), () => "Invalid owner.");

                // Any entry equal to the incoming one, meaning it has the same Id, is removed
                // first so each Id appears once. Re-adding a parameter therefore moves it to the
                // end. Any entries removed this way are reported with a Remove notification
                // before the Add notification.
                var replacedItems = this.parameters.Where(currentParameter => object.Equals(currentParameter, parameter)).ToList();
                this.parameters.RemoveWhere(currentParameter => object.Equals(currentParameter, parameter));
                if (replacedItems.Any())
                {
                    this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, replacedItems));
                }
                this.parameters.Add(parameter);
                this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, parameter));
            }
            catch (Exception caughtException)
            {
                Renravel.Common.ExceptionLogger.LogException(caughtException, "adding {0}[{1}]", nameof(GrpcServiceProcessParameter), parameter);
                throw;
            }
        }

        /// <summary>
        /// Removes the specified element.
        /// </summary>
        /// <param name="parameter">The inputParameter.</param>
        public void Remove(GrpcServiceProcessParameter parameter)
        {
            try
            {
                Renravel.Common.Utility.Guard.State(this.IsImmutable, () => "Cannot modify an immutable collection.");
                // The result of the list removal is discarded, and the Remove notification is
                // raised whether or not the parameter was present.
                _ = this.parameters.Remove(parameter);
                this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, new[] { parameter }));
            }
            catch (Exception caughtException)
            {
                Renravel.Common.ExceptionLogger.LogException(caughtException, "removing {0}[{1}]", nameof(GrpcServiceProcessParameter), parameter);
                throw;
            }
        }

        /// <summary>
        /// Factory method to create a new inputParameter and add it to the collection.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="contractName">The contract.</param>
        /// <param name="contractType">The contract type.</param>
        /// <param name="dataType">The type of the parameter.</param>
        /// <param name="parameterDefinitionIdentifier">The inputParameter definition id.</param>
        /// <param name="classification">The classification that identifies what inputParameter this is.</param>
        /// <returns>The added inputParameter.</returns>
        public GrpcServiceProcessParameter Add(
            string name,
            string contractName,
            string contractType,
            TypeDefinition.ITypeDefinition dataType,
            Renravel.Common.Identifiers.Identifier parameterDefinitionIdentifier,
            TypeDefinition.VariableClassificationType classification = TypeDefinition.VariableClassificationType.None)
        {
            try
            {
                // The owner and immutability checks run before the parameter is built, so no
                // instance is created when the collection cannot accept it.
                Renravel.Common.Utility.Guard.Null(this.ownerServiceProcess, "Owner is not present");
                Renravel.Common.Utility.Guard.State(this.IsImmutable, () => "Cannot modify an immutable view element.");
                var newParam = new GrpcServiceProcessParameter(this.ownerServiceProcess, name, contractName, contractType, dataType, parameterDefinitionIdentifier, classification);
                // The owner passed to the new parameter is this collection's owner, so the owner
                // check inside Add matches; it also replaces any entry with the same definition
                // id.
                this.Add(newParam);
                return newParam;
            }
            catch (Exception caughtException)
            {
                Renravel.Common.ExceptionLogger.LogException(caughtException, "adding parameter named [{0}]", name);
                throw;
            }
        }

        /// <summary>
        /// Removes all elements from this collection which match the specified criteria.
        /// </summary>
        /// <param name="predicate">The condition to be satisified for each element to be removed.</param>
        public void RemoveWhere(Func<GrpcServiceProcessParameter, bool> predicate)
        {
            try
            {
                Renravel.Common.Utility.Guard.State(this.IsImmutable, () => "Cannot modify an immutable entity.");
                // The matches are copied before removal so the notification can still report them
                // afterwards. The predicate is evaluated twice, so it must give the same answer
                // both times. If nothing matches, a Remove notification is still raised with an
                // empty list.
                var removedItems = this.parameters.Where(predicate).ToList();
                this.parameters.RemoveWhere(predicate);
                this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, removedItems));
            }
            catch (Exception caughtException)
            {
                Renravel.Common.ExceptionLogger.LogException(caughtException, "removing parameters matching the specified criteria from gRPC service process [{0}]", this.ownerServiceProcess);
                throw;
            }
        }

        /// <summary>
        /// Removes all parameters from this collection.
        /// </summary>
        public void RemoveAll()
        {
            try
            {
                // When the collection is empty this method does nothing, so it neither checks
                // immutability nor raises an event.
                if (this.parameters.Any())
                {
                    Renravel.Common.Utility.Guard.State(this.IsImmutable, () => "Cannot modify an immutable collection.");
                    // A snapshot is taken before Clear so the notification reports every removed
                    // item.
                    var removedItems = this.parameters.ToList();
                    this.parameters.Clear();
                    this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, removedItems));
                }
            }
            catch (Exception caughtException)
            {
                Renravel.Common.ExceptionLogger.LogException(caughtException, "clearing parameters");
                throw;
            }
        }

        /// <summary>
        /// Called when the collection of child models have changed.
        /// </summary>
        /// <param name="eventArgs">The event data.</param>
        protected void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs eventArgs)
        {
            // The null-conditional call reads the delegate once, so an unsubscribe happening at
            // the same moment cannot cause a null invocation.
            this.CollectionChanged?.Invoke(this, eventArgs);
        }
    }
}
