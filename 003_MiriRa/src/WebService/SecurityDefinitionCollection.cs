/*
 * Keeps an ordered list of security definitions of one kind and raises CollectionChanged after
 * each change, passing the items that were added or removed. Add replaces equal entries, AddRange
 * appends a whole sequence in one event, and RemoveAll empties the list with a single Remove
 * event. Enumeration runs over the live list rather than a copy.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Renravel.Common;

namespace MiriRa.WebService
{
    public class SecurityDefinitionCollection<TSecurityDefinition> : ISecurityDefinitionCollection<TSecurityDefinition> where TSecurityDefinition : ISecurityDefinition
    {
        #region Fields

        private readonly IList<TSecurityDefinition> _securityDefinitions;

        #endregion

        #region Constructors

        public SecurityDefinitionCollection()
        {
            _securityDefinitions = new List<TSecurityDefinition>();
        }

        #endregion

        #region Events

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region Methods

        public IEnumerator<TSecurityDefinition> GetEnumerator()
        {
            // The list's own enumerator is returned, so changing the collection while a loop over
            // it is running makes the next step throw InvalidOperationException.
            return _securityDefinitions.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(TSecurityDefinition securityDefinition)
        {
            try
            {
                // An equal definition already present is removed first, so adding a duplicate
                // replaces it and the list never holds two equal entries; a replaced entry is
                // reported with a Remove event before the Add.
                var replacedSecurityDefinitions = _securityDefinitions.Where(currentSecurityDefinition => Equals(currentSecurityDefinition, securityDefinition)).ToList();
                _securityDefinitions.RemoveWhere(currentSecurityDefinition => Equals(currentSecurityDefinition, securityDefinition));
                if (replacedSecurityDefinitions.Any())
                {
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, replacedSecurityDefinitions));
                }
                _securityDefinitions.Add(securityDefinition);

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, securityDefinition));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding SecurityDefinition[{0}]", securityDefinition);
                throw;
            }
        }

        public void AddRange(IEnumerable<TSecurityDefinition> securityDefinitions)
        {
            try
            {
                // The input is materialized once so the same items are both stored and reported in
                // the event, even when the source is a lazy query that could yield different items
                // on a second pass.
                var securityDefinitionsToAdd = securityDefinitions.ToList();
                _securityDefinitions.AddRange(securityDefinitionsToAdd);
                // One event covers the whole range, so listeners see a single Add carrying every
                // new item rather than one event per item.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, securityDefinitionsToAdd));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding SecurityDefinitions");
                throw;
            }
        }

        public void Remove(TSecurityDefinition securityDefinition)
        {
            try
            {
                // The Remove event below is raised whether or not the item was found in the list.
                _securityDefinitions.Remove(securityDefinition);

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, securityDefinition));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing SecurityDefinition[{0}]", securityDefinition);
                throw;
            }
        }

        public void RemoveAll()
        {
            try
            {
                // An empty collection raises no event at all.
                if (_securityDefinitions.Any())
                {
                    // The snapshot is taken before Clear so the event can still report every
                    // removed definition.
                    var securityDefinitionsToRemove = _securityDefinitions.ToList();
                    _securityDefinitions.Clear();

                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, securityDefinitionsToRemove));
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "clearing security definitions");
                throw;
            }
        }

        public bool Exists(Predicate<TSecurityDefinition> match)
        {
            try
            {
                // The field is typed as IList, which has no Exists method, so the items are copied
                // into a List first and match runs over that copy.
                return _securityDefinitions.ToList().Exists(match);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding the security definition");
                throw;
            }
        }

        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
        {
            // Handlers run synchronously on the caller's thread, after the list has already
            // changed.
            CollectionChanged?.Invoke(this, eventArgs);
        }

        #endregion
    }
}
