/*
 * Holds one translated string for a locale code, translation key and owning library, and raises
 * PropertyChanged when a property really changes. Each setter first compares the new value with
 * the stored one and returns early on a match, so no event fires and Guard.State is not reached.
 * Otherwise it calls Guard.State with IsImmutable, stores the value and raises the event. Equality
 * and hashing use only locale code, owner library and translation key.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Project;

namespace MiriRa.Localization
{
	public class LocaleEntry : INotifyPropertyChanged
	{
		#region Fields

		bool isAutoTranslated;
		string localeCode;
		ILibraryDefinition ownerLibrary;
		string translationKey;
		string value;
		/// <summary>
		/// Starts false. Its setter has no Guard.State call, so it can be switched either way at
		/// any time.
		/// </summary>
		bool isImmutable;

		#endregion

		#region Events

		[PublicAPI]
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Properties

		[PublicAPI]
		[NotNull]
		public string TranslationKey
		{
			get => translationKey;
			set {
				// Ordinal comparison: "Key" and "key" differ, so a change of case alone still
				// reaches the guard and raises the event.
				if (string.Equals(translationKey, value, StringComparison.Ordinal))
					return;

				Guard.State(IsImmutable, "Cannot modify an immutable locale entry.");
				translationKey = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(TranslationKey)));
			}
		}

		[PublicAPI]
		public bool IsImmutable
		{
			get => isImmutable;
			set {
				if (isImmutable == value)
					return;
				isImmutable = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsImmutable)));
			}
		}

		[PublicAPI]
		[NotNull]
		public string Value
		{
			get => value;
			set {
				if (string.Equals(this.value, value, StringComparison.Ordinal))
					return;
				Guard.State(IsImmutable, "Cannot modify an immutable locale entry.");
				this.value = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Value)));
			}
		}

		[PublicAPI]
		[NotNull]
		public string LocaleCode
		{
			get => localeCode;
			set {
				if (string.Equals(localeCode, value, StringComparison.Ordinal))
					return;
				Guard.State(IsImmutable, "Cannot modify an immutable locale entry.");
				localeCode = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(LocaleCode)));
			}
		}

		[PublicAPI]
		public bool IsAutoTranslated
		{
			get => isAutoTranslated;
			set {
				if (isAutoTranslated == value)
					return;
				Guard.State(IsImmutable, "Cannot modify an immutable locale entry.");
				isAutoTranslated = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsAutoTranslated)));
			}
		}

		[PublicAPI]
		[NotNull]
		public ILibraryDefinition OwnerLibrary
		{
			get => ownerLibrary;
			set {
				// object.Equals returns true for the same reference, false if either side is null,
				// and otherwise uses the library's own Equals.
				if (Equals(ownerLibrary, value))
					return;
				Guard.State(IsImmutable, "Cannot modify an immutable locale entry.");
				ownerLibrary = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(OwnerLibrary)));
			}
		}

		#endregion

		#region Constructors

		[PublicAPI]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public LocaleEntry([NotNull] string translationKey, [NotNull] string localeCode, [NotNull] string value,
			ILibraryDefinition ownerLibrary, bool isAutoTranslated = false)
		{
			// Assigns through the setters, so each value gets the same comparison, Guard.State
			// call and event while isImmutable is still false. A null argument equals the null
			// field and is skipped.
			TranslationKey = translationKey;
			LocaleCode = localeCode;
			Value = value;
			OwnerLibrary = ownerLibrary;
			IsAutoTranslated = isAutoTranslated;
		}

		#endregion

		#region Methods

		[PublicAPI]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			return string.Format("LocaleCode: {0} TranslationKey: {1}, Value: {2}, Library {3}",
				LocaleCode, TranslationKey, Value, OwnerLibrary);
		}

		[PublicAPI]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Equals(LocaleEntry other)
		{
			// Value and IsAutoTranslated are ignored, so two entries with different text for the
			// same key, locale and library are equal. The static string.Equals compares ordinally.
			return other != null && string.Equals(localeCode, other.LocaleCode) && Equals(ownerLibrary, other.OwnerLibrary) &&
				string.Equals(translationKey, other.TranslationKey);
		}

		[PublicAPI]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Equals(object other)
		{
			if (other == null)
				return false;
			// Reference comparison, since LocaleEntry defines no == operator.
			if (this == other)
				return true;
			return other is LocaleEntry o && Equals(o);
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override int GetHashCode()
		{
			unchecked {
				// Hashes the same three fields Equals compares, so equal entries get equal hashes.
				// Multiplying by 397 before each XOR makes field order matter, and unchecked lets
				// it wrap. With null locale and library: (0*397)^0 = 0, then (0*397)^hash(key) =
				// hash(key).
				int hashCode = localeCode != null ? localeCode.GetHashCode() : 0;
				hashCode = (hashCode * 397) ^ (ownerLibrary != null ? ownerLibrary.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (translationKey != null ? translationKey.GetHashCode() : 0);
				return hashCode;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
			=> PropertyChanged?.Invoke(this, eventArgs);
		
		#endregion
	}
}
