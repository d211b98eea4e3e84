using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Renravel.Common.Extension;

namespace Renravel.UI.Common.UserControls
{
	/// <summary>Represents a WPF <see cref="TextBox" /> control whose text contents are dynamically filtered according to a <see cref="Regex" /> <see cref="FilterRegex" /> that can be changed at any time.</summary>
	public class RenravelAdjustableFilterTextBox : RenravelFilterableTextBox
	{
		#region Fields

		/// <summary>Identifies the <see cref="FilterRegex" /> dependency property.</summary>
		public static readonly DependencyProperty FilterRegexProperty;
		#endregion


		#region Constructors

		/// <summary>Initializes a new instance of the <see cref="RenravelAdjustableFilterTextBox" /> static properties.</summary>
		static RenravelAdjustableFilterTextBox()
		{
			// The owner type is registered as RenravelTextBox rather than this class, and the
			// default value is null, so no filter is applied until the property is set.
			FilterRegexProperty = DependencyProperty.Register("FilterRegex", typeof (string), typeof (RenravelTextBox), new PropertyMetadata(null, FilterRegexPropertyChanged));
		}
		#endregion


		#region Properties

		/// <summary>Gets or sets the filter <see cref="Regex" /> string for this <see cref="RenravelAdjustableFilterTextBox" />.</summary>
		/// <remarks>When the value changes, the filter is dynamically applied to the <see cref="RenravelTextBox.InputTextBox" />.</remarks>
		public string FilterRegex
		{
			get { return (string) GetValue(FilterRegexProperty); }
			set { SetValue(FilterRegexProperty, value); }
		}
		#endregion


		#region Methods

		/// <summary>Dynamically updates text filtering for the new <see cref="FilterRegex" />.</summary>
		/// <param name="o">The <see cref="DependencyObject" />.</param>
		/// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"></see> instance containing the event data.</param>
		private static void FilterRegexPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var filterableTextBox = (RenravelAdjustableFilterTextBox) o;
			// A non-empty pattern replaces the filter and attaches the handlers to the inner text
			// box. Any handlers attached by an earlier pattern are detached first, so they are
			// attached only once.
			if (filterableTextBox.FilterRegex.IsNotEmpty())
			{
				filterableTextBox.AllowedCharactersRegex = new Regex(filterableTextBox.FilterRegex);
				// Before the template is applied InputTextBox is null, so only the regex is stored
				// here and the handlers are left to OnApplyTemplate.
				if (filterableTextBox.InputTextBox != null)
				{
					filterableTextBox.InputTextBox.PreviewKeyDown -= HandlePreviewKeyDownEvent;
					filterableTextBox.InputTextBox.PreviewTextInput -= HandlePreviewTextInputEvent;
					DataObject.RemovePastingHandler(filterableTextBox.InputTextBox, filterableTextBox.HandleTextBoxPasteEvent);
					filterableTextBox.InputTextBox.PreviewKeyDown += HandlePreviewKeyDownEvent;
					filterableTextBox.InputTextBox.PreviewTextInput += HandlePreviewTextInputEvent;
					DataObject.AddPastingHandler(filterableTextBox.InputTextBox, filterableTextBox.HandleTextBoxPasteEvent);
				}
			}
			else
			{
				// An empty or null pattern detaches the handlers, but the last compiled filter is
				// kept in AllowedCharactersRegex.
				if (filterableTextBox.InputTextBox != null)
				{
					filterableTextBox.InputTextBox.PreviewTextInput -= HandlePreviewTextInputEvent;
					filterableTextBox.InputTextBox.PreviewKeyDown -= HandlePreviewKeyDownEvent;
					DataObject.RemovePastingHandler(filterableTextBox.InputTextBox, filterableTextBox.HandleTextBoxPasteEvent);
				}
			}
		}
		#endregion
	}
}
