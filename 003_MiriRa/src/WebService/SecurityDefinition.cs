/*
 * Base for REST security definitions: it stores the contract name, name and Id and raises
 * PropertyChanged whenever a setter stores a value different from the current one. Subclasses
 * reuse OnPropertyChanged for their own properties, and CallerMemberName fills in the name of the
 * property that called it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;

namespace MiriRa.WebService
{
    public abstract class SecurityDefinition : ISecurityDefinition
    {
        #region Fields

        private string _contractName;
        private string _name;
        private Identifier _id;
        private PropertyChangedEventHandler _propertyChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Id can be set only here, through its private setter; at this point no handler is
        /// attached yet, so the change notification it raises reaches nobody.
        /// </summary>
        protected SecurityDefinition(Identifier id)
        {
            Id = id;
        }

        protected SecurityDefinition(string contractName, string name, Identifier id)
            : this(id)
        {
            ContractName = contractName;
            Name = name;
        }

        #endregion

        #region Properties

        public string ContractName
        {
            get { return _contractName; }
            set
            {
                // Ordinal comparison: strings that differ only by case count as changed and raise
                // the event.
                if (string.Equals(_contractName, value, StringComparison.Ordinal))
                    return;

                _contractName = value;
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;

                _name = value;
                OnPropertyChanged();
            }
        }

        public Identifier Id
        {
            get { return _id; }
            private set
            {
                if (_id == value)
                    return;

                _id = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// Explicit accessors keep the handlers in _propertyChanged, which OnPropertyChanged reads.
        /// Removing a handler that was never added leaves the delegate unchanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
