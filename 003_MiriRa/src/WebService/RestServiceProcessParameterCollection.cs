/*
 * Keeps the parameters of one REST service process for one parameter type in a list and reports
 * each change through CollectionChanged. Mutators are guarded by IsImmutable, and Add also
 * requires that the parameter already belongs to the same owner. Adding a parameter equal to one
 * already held (same Name, Owner and ParameterType) replaces it. The factory Add overload builds a
 * parameter, ORs in the collection's own parameter type, and then goes through that same replace
 * path. Setting IsImmutable pushes the flag down to each parameter held, and failures are logged
 * through ExceptionLogger and rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using MiriRa.WebService.Interface;

namespace MiriRa.WebService
{
    public class RestServiceProcessParameterCollection : IProcessParameterCollection<RestServiceProcessParameter>
    {
        /// <summary>
        /// Owner that every added parameter must match; it may be null here, and the factory Add
        /// overload checks it with Guard.Null before anything else.
        /// </summary>
        private readonly IRestServiceProcessDefinition _restServiceProcess;
        private readonly IList<RestServiceProcessParameter> _parameters;
        /// <summary>
        /// Read only by the factory Add overload, which ORs it with the caller's parameter type.
        /// </summary>
        private readonly RestProcessParameterType _parameterType;
        private bool _isImmutable;
        
        [field: NonSerialized]
        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public RestServiceProcessParameterCollection(IRestServiceProcessDefinition ownerRestServiceProcess, RestProcessParameterType parameterType)
        {
            _restServiceProcess = ownerRestServiceProcess;
            _parameterType = parameterType;
            _parameters = new List<RestServiceProcessParameter>();
        }

        public bool IsImmutable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _isImmutable; }
            // No early return: every assignment, even of the current value, walks the list and
            // sets each parameter's flag, and a parameter's setter raises PropertyChanged only
            // when its flag actually changes. Parameters added later are not touched by this loop.
            [MethodImpl(MethodImplOptions.NoInlining)] set
            {
                _isImmutable = value;
                foreach (var restServiceProcessParameter in _parameters)
                {
                    restServiceProcessParameter.IsImmutable = _isImmutable;
                }
            }
        }

        /// <summary>
        /// Don't use the IEnumerator returned by this method to modify the collection
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public IEnumerator<RestServiceProcessParameter> GetEnumerator() { return _parameters.GetEnumerator(); }

        /// <summary>
        /// Forwards to the generic enumerator, so both walk the underlying List directly without
        /// copying; changing the collection mid-walk makes the List enumerator throw
        /// InvalidOperationException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public void Add(RestServiceProcessParameter parameter)
        {
            try
            {
                // Immutability is checked before ownership, so a frozen collection reports that
                // first; a null parameter fails when its Owner is read and is logged like any
                // other failure.
                Guard.State(IsImmutable, "Cannot modify an immutable collection.");
                // The parameter must already point at this collection's owner under object.Equals;
                // Add never reassigns Owner.
                Guard.State(!Equals(parameter.Owner, _restServiceProcess), "Invalid owner.");

                // Any parameter equal to the new one (same Name, Owner and ParameterType) is
                // dropped first, so Add acts as a replace and the new item goes to the end. A
                // replaced item is reported with a Remove event before the Add event.
                var replacedParameters = _parameters.Where(currentParameter => Equals(currentParameter, parameter)).ToList();
                // The snapshot is taken before removal so the Remove event can still list the
                // dropped items. Example: holding A named "x" and adding A2 named "x" with the
                // same owner and type removes A, raises Remove [A], appends A2 and raises Add A2.
                // Adding the same instance again moves it to the end.
                _parameters.RemoveWhere(currentParameter => Equals(currentParameter, parameter));
                if (replacedParameters.Any())
                {
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, replacedParameters));
                }
                _parameters.Add(parameter);
                // The Add event carries the single item and no index, even though the item always
                // lands at the end.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, parameter));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding RestServiceProcessParameter[{0}]", parameter); 
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public void Remove(RestServiceProcessParameter parameter)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable collection.");
                // List.Remove uses the IEquatable Equals, so it drops the first entry with the
                // same Name, Owner and ParameterType, not necessarily this instance. The event
                // below is raised with the argument either way.
                _parameters.Remove(parameter);

                OnCollectionChanged(
                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new[] { parameter }));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing RestServiceProcessParameter[{0}]", parameter); 
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RestServiceProcessParameter Add(
            string name, 
            string contractName, 
            string contractType, 
            ITypeDefinition dataType, 
            RestProcessParameterType parameterType, 
            bool isOptional,
            Identifier parameterDefinitionIdentifier,
            VariableClassificationType classification = VariableClassificationType.None)
        {
            try
            {
                // The new parameter is built with this collection's owner, so the ownership check
                // inside Add(parameter) holds.
                Guard.Null(_restServiceProcess, "Owner is not present");
                Guard.State(IsImmutable, "Cannot modify an immutable view element.");

                // The OR puts both sets of bits on the new parameter, so the collection's own type
                // is always included; passing the same value as the collection's type leaves it
                // unchanged.
                var parameter = new RestServiceProcessParameter(
                    _restServiceProcess, _parameterType | parameterType, name, contractName, contractType, dataType,
                    isOptional, parameterDefinitionIdentifier, classification);
                // Delegating applies the replace rule and its events; an error there is logged by
                // that method and again here before the rethrow.
                Add(parameter);
                return parameter;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding parameter named [{0}]", name); 
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveWhere(Func<RestServiceProcessParameter, bool> predicate)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable entity.");

                // The predicate runs once here for the snapshot and again inside RemoveWhere, so
                // it must give the same answers both times for the event to list exactly what was
                // removed. The Remove event is raised even when nothing matched, with an empty
                // list.
                var itemsToRemove = _parameters.Where(predicate).ToList();
                _parameters.RemoveWhere(predicate);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, itemsToRemove));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing parameters matching the specified criteria from restService process [{0}]", _restServiceProcess);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public void RemoveAll()
        {
            try
            {
                // On an empty collection the method returns before the immutability check, so
                // clearing an already empty frozen collection succeeds and raises no event.
                if (_parameters.Any())
                {
                    Guard.State(IsImmutable, "Cannot modify an immutable collection.");
                    // The copy is taken before Clear so the single Remove event can list every
                    // item that was held.
                    var parametersList = _parameters.ToList();
                    _parameters.Clear();
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, parametersList));
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "clearing parameters"); 
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
        {
            // The local copy keeps a handler removed between the null check and the call from
            // causing a null dereference.
            var handler = CollectionChanged;
            handler?.Invoke(this, eventArgs);
        }
    }
}
