/*
 * Supplies pack container properties that add no members or values to types and report no
 * translation keys. It tracks two flags, clone and immutable, and raises PropertyChanged only when
 * a flag actually changes. Clone marks the instance as a clone before copying it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Renravel.Common;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
	/// <summary>
	/// Property provider of a pack container definition.
	/// </summary>
	public class ViewElementPackDefinitionProperties : IViewElementContainerDefinitionPropertyProvider<IViewElementPackDefinition>, IImmutableObject, ICloneable, INotifyPropertyChanged
	{
		#region Implementation of IImmutableObject

		public event PropertyChangedEventHandler PropertyChanged;

		public IEnumerable<string> TranslationKeys {
			// Returns an empty sequence, so there are no keys to translate.
			get { return Enumerable.Empty<string>(); }
		}

		#region IsClone

		private bool isClone;

		public bool IsClone {
			get { return isClone; }
			set {
				// Because of this equality check, assigning the current value raises no event.
				if (isClone != value) {
					isClone = value;
					OnPropertyChanged(new PropertyChangedEventArgs("IsClone"));
				}
			}
		}

		#endregion
		#region IsImmutable

		private bool isImmutable;

		public bool IsImmutable {
			get { return isImmutable; }
			set {
				if (isImmutable != value) {
					isImmutable = value;
					OnPropertyChanged(new PropertyChangedEventArgs("IsImmutable"));
				}
			}
		}

		#endregion
		#region Public methods

		public object Clone()
		{
			try {
				// This is set before MemberwiseClone, so both the original and the copy report
				// IsClone true. The event fires on the original only if the flag was false.
				IsClone = true;
				// This is a shallow copy, so the copy shares the same PropertyChanged subscribers.
				return MemberwiseClone();
			}
			catch (Exception e) {
				ExceptionLogger.LogException(e, "cloning [{0}]", GetType());
				throw;
			}
		}

		#endregion
		#endregion
		#region Implementation of ITypePropertyProvider

		/// <summary>
		/// Empty body: packs contribute no members to the view type.
		/// </summary>
		public void AddMembersToType(ComplexTypeDefinition viewType)
		{
		}

		#region Implementation of ITypeInstancePropertyProvider

		public void AddValuesToTypeInstance(TypeDefinitionInstance typeInstance)
		{
		}

		#endregion
		#endregion
		#region Protected methods

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			// Copying the handler to a local keeps the null check and the call on the same
			// delegate, even if subscribers detach in between.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) {
				handler(this, eventArgs);
			}
		}

		#endregion
	}
}
