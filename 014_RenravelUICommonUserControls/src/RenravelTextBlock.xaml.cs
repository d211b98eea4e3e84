/*
 * Shortens a TextBlock's text with a "..." marker so that it fits a width, by coercing the Text
 * property. When TextTrimmingEnabled is on and the measured text is wider than TextTrimmingWidth
 * (or ActualWidth when that is not positive), GetApproximateCharacterCount first jumps down to a
 * rough character count. CoerceText then counts down one character at a time, trimming with
 * StringTrimmer.Trim and measuring with FormattedText until the text fits. Coercion starts again
 * from the assigned text each time, so when OnRenderSizeChanged re-runs it after a resize, a
 * longer version can come back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Renravel.Infrastructure.Utility;

namespace Renravel.UI.Common.UserControls
{
	public class RenravelTextBlock : TextBlock
	{
		public double TextTrimmingWidth
		{
			get => (double) GetValue(TextTrimmingWidthProperty);
			set => SetValue(TextTrimmingWidthProperty, value);
		}

		public TextTrimmingLocationType TextTrimmingLocationType
		{
			get => (TextTrimmingLocationType) GetValue(TextTrimmingLocationTypeProperty);
			set => SetValue(TextTrimmingLocationTypeProperty, value);
		}

		public bool TextTrimmingIncludeDelimiter
		{
			get => (bool) GetValue(TextTrimmingIncludeDelimiterProperty);
			set => SetValue(TextTrimmingIncludeDelimiterProperty, value);
		}

		public string TextTrimmingWordDelimiter
		{
			get => (string) GetValue(TextTrimmingWordDelimiterProperty);
			set => SetValue(TextTrimmingWordDelimiterProperty, value);
		}

		public bool TextTrimmingEnabled
		{
			get => (bool) GetValue(TextTrimmingEnabledProperty);
			set => SetValue(TextTrimmingEnabledProperty, value);
		}

		static RenravelTextBlock()
		{
			TextTrimmingEnabledProperty = DependencyProperty.Register(
				nameof(TextTrimmingEnabled),
				typeof(bool),
				typeof(RenravelTextBlock),
				new PropertyMetadata(false, OnTextTrimmingEnabledChanged));

			TextTrimmingIncludeDelimiterProperty = DependencyProperty.Register(
				nameof(TextTrimmingIncludeDelimiter),
				typeof(bool),
				typeof(RenravelTextBlock),
				new PropertyMetadata(false));

			TextTrimmingLocationTypeProperty = DependencyProperty.Register(
				nameof(TextTrimmingLocationType),
				typeof(TextTrimmingLocationType),
				typeof(RenravelTextBlock),
				new PropertyMetadata(TextTrimmingLocationType.Right));

			TextTrimmingWordDelimiterProperty = DependencyProperty.Register(
				nameof(TextTrimmingWordDelimiter),
				typeof(string),
				typeof(RenravelTextBlock),
				new PropertyMetadata(" "));

			TextTrimmingWidthProperty = DependencyProperty.Register(
				nameof(TextTrimmingWidth),
				typeof(double),
				typeof(RenravelTextBlock),
				new PropertyMetadata(0.0));

			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(RenravelTextBlock),
				new FrameworkPropertyMetadata(typeof(RenravelTextBlock)));

			// Attaches CoerceText to Text for this type, so each assigned value and each
			// CoerceValue call passes through trimming while the base value keeps the full text.
			TextProperty.AddOwner(
				typeof(RenravelTextBlock), new FrameworkPropertyMetadata(
					string.Empty,
					null,
					CoerceText));
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			// A size change alters the available width, so the trimmed text is recomputed from the
			// full base text.
			CoerceValue(TextProperty);
		}

		private static void OnTextTrimmingEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			// Enabling also turns on the built-in CharacterEllipsis trimming, and disabling turns
			// it off. Text is not re-coerced here.
			if ((bool) e.NewValue)
			{
				o.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
			}
			else
			{
				o.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.None);
			}
		}

		private static object CoerceText(DependencyObject o, object baseValue)
		{
			// Convert.ToString turns a null Text into an empty string.
			var text = Convert.ToString(baseValue);

			if (text.IsNotEmpty() && (bool) o.GetValue(TextTrimmingEnabledProperty))
			{
				var baseTextBlock = (RenravelTextBlock) o;
				// An empty TextTrimmingWordDelimiter falls back to '.' and ' '; otherwise only its
				// first character is used as the delimiter.
				var delimiters = baseTextBlock.TextTrimmingWordDelimiter.IsEmpty()
					? new[] {'.', ' '}
					: new[] {baseTextBlock.TextTrimmingWordDelimiter[0]};
				var typeface = CreateTypeface(baseTextBlock);
				var textWidth = MeasureTextWidth(text, baseTextBlock, typeface);
				// A positive TextTrimmingWidth wins over ActualWidth. Before layout, ActualWidth
				// is 0, so text measuring wider than 0 is trimmed until the re-coercion after a
				// resize.
				var availableWidth = baseTextBlock.TextTrimmingWidth > 0 ? baseTextBlock.TextTrimmingWidth : baseTextBlock.ActualWidth;

				if (availableWidth < textWidth)
				{
					// Try all possible character count for coming up with a text which
					// will be less than or equal to the available width.
					for (var characterCount = GetApproximateCharacterCount(text, baseTextBlock, typeface); characterCount > 0; characterCount--)
					{
						// Each pass trims the result of the previous pass rather than the original
						// text. The loop ends at the first fit or after a count of 1, leaving the
						// last trimmed text.
						text = StringTrimmer.Trim(
							text, characterCount, delimiters, "...",
							baseTextBlock.TextTrimmingIncludeDelimiter, baseTextBlock.TextTrimmingLocationType);

						textWidth = MeasureTextWidth(text, baseTextBlock, typeface);
						if (textWidth <= availableWidth)
						{
							break;
						}
					}
				}
			}

			return text;
		}

		/// <summary>
		/// Finds a starting count for CoerceText by dividing the length by 1.5, 2.25, 3.375 and so
		/// on, trimming and measuring each time, until the text fits or the count falls below 1. It
		/// returns the count from the step before the fitting one. For 60 characters, if 40 is too
		/// wide and 26 fits, it returns 40; if 40 already fits, it returns 60.
		/// </summary>
		private static int GetApproximateCharacterCount(string text, RenravelTextBlock baseTextBlock, Typeface typeface)
		{
			int actualTextWidth;
			var delimiters = baseTextBlock.TextTrimmingWordDelimiter.IsEmpty()
				? new[] {'.', ' '}
				: new[] {baseTextBlock.TextTrimmingWordDelimiter[0]};

			var textLength = text.Length;
			var approximationFactor = 1.0;
			var availableWidth = baseTextBlock.TextTrimmingWidth > 0 ? baseTextBlock.TextTrimmingWidth : baseTextBlock.ActualWidth;

			do
			{
				approximationFactor = approximationFactor * 1.5;

				// Doing approximation in the hope that by almost one
				// iteration we find the text which is close to the required size.
				var approximateCharacterCount = (int) (textLength / approximationFactor);
				// As in CoerceText, each trim works on the previous result, while textLength stays
				// the original length.
				text = StringTrimmer.Trim(
					text, approximateCharacterCount, delimiters, "...",
					baseTextBlock.TextTrimmingIncludeDelimiter, baseTextBlock.TextTrimmingLocationType);

				actualTextWidth = MeasureTextWidth(text, baseTextBlock, typeface);
			} while (actualTextWidth > availableWidth && textLength / approximationFactor >= 1);

			return (int) (textLength / (approximationFactor / 1.5));
		}

		/// <summary>
		/// Measures with the control's font, size and DPI scale, counting trailing spaces, and
		/// floors the result to whole pixels; for example, 87.6 becomes 87.
		/// </summary>
		private static int MeasureTextWidth(string text, TextBlock baseTextBlock, Typeface typeface)
		{
			var formattedText = new FormattedText(
				text,
				CultureInfo.CurrentCulture,
				FlowDirection.LeftToRight,
				typeface,
				baseTextBlock.FontSize,
				baseTextBlock.Foreground,
				null,
				TextFormattingMode.Ideal, VisualTreeHelper.GetDpi(baseTextBlock).PixelsPerDip);

			return (int) Math.Floor(formattedText.WidthIncludingTrailingWhitespace);
		}

		private static Typeface CreateTypeface(TextBlock o)
		{
			return new Typeface(o.FontFamily, o.FontStyle, o.FontWeight, o.FontStretch);
		}

		public static readonly System.Windows.DependencyProperty TextTrimmingEnabledProperty;
		public static readonly System.Windows.DependencyProperty TextTrimmingIncludeDelimiterProperty;
		public static readonly System.Windows.DependencyProperty TextTrimmingLocationTypeProperty;
		public static readonly System.Windows.DependencyProperty TextTrimmingWordDelimiterProperty;
		public static readonly System.Windows.DependencyProperty TextTrimmingWidthProperty;
	}
}
