using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
    /// <summary>An entity change.</summary>
    public abstract class ChangeContainer : ChangeBase
    {
        /// <summary>
        /// Keys of (Id, ChangeType) ever added, used to find and replace an earlier item with the
        /// same key.
        /// </summary>
        private readonly HashSet<System.Tuple<Identifier, ChangeType>> _changeItemKeys;

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeContainer" /> class.
        /// </summary>
        /// <param name="identifier">The unique identifier.</param>
        /// <param name="changeType">Type of the change.</param>
        protected ChangeContainer(Identifier identifier, ChangeType changeType)
            : base(identifier, changeType)
        {
            ChangeItems = new List<ChangeBase>();
            _changeItemKeys = new HashSet<System.Tuple<Identifier, ChangeType>>();
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets the attribute changes.
        /// </summary>
        /// <value>The attribute changes.</value>
        public IEnumerable<ChangeBase> ChangeItems { get; private set; }

        #endregion public properties

        #region protected methods

        /// <summary>
        /// Adds the specified attribute change.
        /// </summary>
        /// <param name="changeItem">if type is change item.</param>
        protected void AddChangeItem(ChangeBase changeItem)
        {
            // Works on a copy and reassigns ChangeItems, so a sequence handed out earlier is not
            // changed underneath a caller.
            List<ChangeBase> changeItems = ChangeItems.ToList();
            System.Tuple<Identifier, ChangeType> key = System.Tuple.Create(changeItem.Id, changeItem.ChangeType);
            if (_changeItemKeys.Contains(key))
            {
                // At most one item per (Id, ChangeType): a repeat add replaces the old item and
                // moves it to the end.
                changeItems.RemoveAll(currentChangeItem => currentChangeItem.Id == changeItem.Id && currentChangeItem.ChangeType == changeItem.ChangeType);
            }
            changeItems.Add(changeItem);
            _changeItemKeys.Add(key);
            ChangeItems = changeItems;
        }

        /// <summary>
        /// Removes the attribute change.
        /// </summary>
        /// <param name="changeItem">to remove.</param>
        protected void RemoveChangeItem(ChangeBase changeItem)
        {
            var changeItems = this.ChangeItems.ToList();
            // The key stays in _changeItemKeys after removal, so a later add of the same key runs
            // a RemoveAll that matches nothing.
            changeItems.RemoveAll(currentChangeItem => currentChangeItem.Id == changeItem.Id && currentChangeItem.ChangeType == changeItem.ChangeType);
            this.ChangeItems = changeItems;
        }

        #endregion
    }
}
