/*
 * Links an external reference definition, its owner, to one external reference resource it depends
 * on, and raises PropertyChanged when the owner, the reference or the immutability flag changes.
 * Equality and the hash code are computed from owner and reference together. This is what lets
 * ExternalReferenceDependencyCollection.Add replace an equal entry instead of keeping a duplicate.
 * The Owner and Reference setters consult IsImmutable through Guard.State only when the value
 * actually differs, so assigning the current value to an immutable instance does nothing. CopyTo
 * builds a dependency for another owner with a new resource of the same name and library.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Utility;

namespace MiriRa.ExternalService
{
    public class ExternalReferenceDependency : INotifyPropertyChanged, IEquatable<ExternalReferenceDependency>
    {
        private IExternalReferenceDefinition _owner;
        private IExternalReferenceResource _reference;
        private bool _isImmutable;

        public event PropertyChangedEventHandler PropertyChanged;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ExternalReferenceDependency(IExternalReferenceDefinition owner)
            : this(owner, null)
        {
        }

        /// <summary>
        /// Reference may be null here; the serializer leaves such dependencies out when writing
        /// XML.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ExternalReferenceDependency(IExternalReferenceDefinition owner, IExternalReferenceResource reference)
        {
            _owner = owner;
            _reference = reference;
        }

        public bool IsImmutable
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return _isImmutable; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // Setting the flag to its current value raises no event.
                if (_isImmutable == value)
                {
                    return;
                }

                _isImmutable = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsImmutable)));
            }
        }

        public IExternalReferenceResource Reference
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return _reference; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                // The equality check runs before the immutability guard, so re-assigning the same
                // resource never reaches Guard.State.
                if (Equals(_reference, value))
                {
                    return;
                }

                Guard.State(IsImmutable, "Cannot modify an immutable object.");
                _reference = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Reference)));
            }
        }

        public IExternalReferenceDefinition Owner
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return _owner; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // Same order as Reference: an unchanged owner returns before the guard and without
                // an event.
                if (Equals(_owner, value))
                {
                    return;
                }

                Guard.State(IsImmutable, "Cannot modify an immutable object.");
                _owner = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Owner)));
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool Equals(ExternalReferenceDependency other)
        {
            // Owner is compared through the public property and reference through the field, both
            // with object.Equals, so two nulls count as equal.
            return other != null && Equals(_owner, other.Owner) && Equals(_reference, other._reference);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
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
            // The runtime types must match exactly, so an instance of a derived type never equals
            // a base instance even with the same owner and reference.
            if (other.GetType() != GetType())
            {
                return false;
            }
            return Equals((ExternalReferenceDependency)other);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // Computes (ownerHash * 397) XOR referenceHash, counting null as 0; for example an
            // owner hash of 2 with a null reference gives 794, and both null give 0. The
            // multiplier makes swapped owner and reference hashes unlikely to collide.
            return ((_owner != null ? _owner.GetHashCode() : 0) * 397) ^ (_reference != null ? _reference.GetHashCode() : 0);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return $"Reference: {Reference}, Owner: {Owner}";
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ExternalReferenceDependency CopyTo(IExternalReferenceDefinition newOwner)
        {
            try
            {
                // The initializer sets Reference before IsImmutable, so the Reference setter runs
                // while the new copy is still mutable; the reverse order would put that assignment
                // behind the immutability guard whenever the new owner is immutable. A null
                // Reference throws here, and the exception is logged with this dependency and its
                // owner before being rethrown.
                return new ExternalReferenceDependency(newOwner)
                {
                    Reference = new ExternalReferenceResource(Reference.Name, Reference.LibraryDefinition.LibraryDco, newOwner),
                    IsImmutable = newOwner.IsImmutable
                };
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "copying dependency [{0}] from [{1}]", this, Owner);
                throw;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [global::System.CodeDom.Compiler.GeneratedCode("PropertyChanged.Fody", "3.2.8.0"), global::System.Diagnostics.DebuggerNonUserCode]
        protected void OnPropertyChanged(global::System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            // The handler is copied to a local first so that an unsubscribe between the null check
            // and the call cannot lead to invoking null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
    }
}
