/*
 * Holds the dependencies of one external reference definition in a list, supports enumeration, and
 * raises CollectionChanged for each add, replace, remove and clear. A dependency being added is
 * checked against the collection's owner. The list does not keep two equal dependencies: adding
 * one that equals an existing entry removes the old entry and appends the new one. Setting
 * IsImmutable on the collection passes the flag to every dependency currently held. The mutating
 * methods hand the flag to Guard.State before changing anything. Failures in the mutating methods
 * are logged with context and rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Utility;

namespace MiriRa.ExternalService
{
    public class ExternalReferenceDependencyCollection : IEnumerable<ExternalReferenceDependency>, INotifyCollectionChanged
    {
        /// <summary>
        /// Kept in insertion order, except that a replaced dependency moves to the end.
        /// </summary>
        private readonly IList<ExternalReferenceDependency> _dependencies;
        /// <summary>
        /// Fixed at construction; Add(resource) passes it to Guard.Null before creating a
        /// dependency for it.
        /// </summary>
        private readonly IExternalReferenceDefinition _ownerExternalReference;

        private bool _isImmutable;


        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public bool IsImmutable
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return _isImmutable; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // The flag is stored first and then pushed to each dependency present at this
                // moment; dependencies added later are not touched by this loop.
                _isImmutable = value;
                foreach (var dependency in _dependencies)
                {
                    dependency.IsImmutable = _isImmutable;
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ExternalReferenceDependencyCollection(IExternalReferenceDefinition ownerExternalReference)
        {
            _ownerExternalReference = ownerExternalReference;
            _dependencies = new List<ExternalReferenceDependency>();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IEnumerator<ExternalReferenceDependency> GetEnumerator()
        {
            return _dependencies.GetEnumerator();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Add(ExternalReferenceDependency dependency)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable collection.");
                // The owner is compared with object.Equals against the collection's owner, and a
                // mismatch is reported as "Invalid owner."; CopyTo is the way to build a
                // dependency for a different owner.
                Guard.State(Equals(dependency.Owner, _ownerExternalReference) == false, "Invalid owner.");
                
                // An existing equal entry is removed and the new one is appended at the end. A
                // Remove event is raised for the entry that was replaced, then an Add event.
                var replacedDependencies = _dependencies.Where((currentDependency) => Equals(currentDependency, dependency)).ToList();
                // The matching entries are captured before removal so the Remove event can report
                // them; for example, with entries [A, B], adding A2, which equals A, leaves [B,
                // A2] and raises Remove for A, then Add for A2.
                _dependencies.RemoveWhere((currentDependency) => Equals(currentDependency, dependency));
                if (replacedDependencies.Count > 0)
                {
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, replacedDependencies));
                }

                _dependencies.Add(dependency);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, dependency));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding ExternalReferenceDependency[{0}]", dependency);
                throw;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ExternalReferenceDependency Add(IExternalReferenceResource reference)
        {
            try
            {
                Guard.Null(_ownerExternalReference, "Owner is not present");
                Guard.State(IsImmutable, "Cannot modify an immutable view element.");

                // The new dependency is given this collection's owner, so the owner check in
                // Add(dependency) matches; it is returned so the caller can keep it or remove it
                // later.
                var dependency = new ExternalReferenceDependency(_ownerExternalReference, reference);
                Add(dependency);

                return dependency;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding dependency for [{0}]", reference);
                throw;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Remove(ExternalReferenceDependency dependency)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable collection.");
                // List removal uses ExternalReferenceDependency.Equals, so passing a different
                // instance with the same owner and reference removes the stored one.
                _dependencies.Remove(dependency);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new[] { dependency }));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing ExternalReferenceDependency[{0}]", dependency);
                throw;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Clear()
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable collection.");
                // The items are copied before clearing so that the Remove event can list
                // everything that was removed.
                var itemsRemoved = _dependencies.ToList();
                _dependencies.Clear();
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, itemsRemoved));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "clearing dependencies");
                throw;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
        {
            NotifyCollectionChangedEventHandler handler = CollectionChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }
    }
}
