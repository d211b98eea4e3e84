/*
 * Holds one editable row of the localization editor. It pairs a translation key and value with a
 * baseline key and value taken at construction, and compares the two pairs to detect edits.
 * Setters raise change notifications through PropertyChanged weaving, except those marked
 * DoNotNotify. The parameterless constructor makes a placeholder row that cannot be deleted, while
 * the other constructors build real entries owned by a library.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using MiriRa.Project;
using PropertyChanged;

namespace Renravel.UI.View.LocalizationEditor
{
	[AddINotifyPropertyChangedInterface]
	public class LocaleEntryViewItem : System.ComponentModel.INotifyPropertyChanged
	{
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		[AllowNull]
		public string TranslationKey { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

		/// <summary>
		/// Unlike OriginalValue, this baseline has a public setter, so it can be moved after
		/// construction, which changes what HasChanges reports.
		/// </summary>
		[AllowNull]
		[DoNotNotify]
		public string OriginalTranslationKey { [MethodImpl(MethodImplOptions.NoInlining)] get; set; }

		[AllowNull]
		public string CurrentValue { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

		[AllowNull]
		[DoNotNotify]
		public string OriginalValue { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

		[DoNotNotify]
		public bool IsFirstPopulatedItem { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

		public bool IsPlaceHolder { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

		/// <summary>
		/// A row is deletable only when it is neither a placeholder nor referenced;
		/// IsEntryReferenced true with IsPlaceHolder false still yields false.
		/// </summary>
		public bool IsDeleteAllowed => !IsEntryReferenced && !IsPlaceHolder;

		public bool IsAutoTranslated { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

		[AllowNull]
		public ILibraryDefinition OwnerLibrary { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

		public bool IsEntryReferenced { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

		/// <summary>
		/// Returns true, if any data pertaining to the locale file entry was modified
		/// </summary>
		[DoNotNotify]
		public bool HasChanges => !string.Equals(TranslationKey.CoerceEmptyStringToNull(), OriginalTranslationKey.CoerceEmptyStringToNull()) || !string.Equals(CurrentValue.CoerceEmptyStringToNull(), OriginalValue.CoerceEmptyStringToNull());

		[MethodImpl(MethodImplOptions.NoInlining)]
		public LocaleEntryViewItem([AllowNull] string translationKey, [AllowNull] string currentValue, [AllowNull] ILibraryDefinition ownerLibrary, bool isAutoTranslated = false)
		{
			IsPlaceHolder = false;
			TranslationKey = translationKey;
			// Baselines are copied from the values just assigned, and HasChanges compares current
			// and baseline after CoerceEmptyStringToNull on each; for example, keeping key "a" and
			// editing the value from null to "x" makes HasChanges true.
			OriginalTranslationKey = TranslationKey;
			CurrentValue = currentValue;
			OriginalValue = CurrentValue;
			OwnerLibrary = ownerLibrary;
			IsAutoTranslated = isAutoTranslated;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public LocaleEntryViewItem([AllowNull] string translationKey, [AllowNull] ILibraryDefinition ownerLibrary, bool isAutoTranslated = false)
			: this(translationKey, null, ownerLibrary, isAutoTranslated)
		{ }

		/// <summary>
		/// Creates a boilerplate view item to be rendered in a view.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public LocaleEntryViewItem()
		{
			// Only IsPlaceHolder is set here, so keys, values and OwnerLibrary stay null, and
			// OriginalValue cannot be assigned later because its setter is private.
			IsPlaceHolder = true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			return $"TranslationKey: {TranslationKey}, CurrentValue: {CurrentValue}, OriginalValue: {OriginalValue}";
		}
	}
}
