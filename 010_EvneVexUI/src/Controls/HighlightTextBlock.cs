/*
 * TextBlock whose inlines are built from TextSource. Each case-insensitive occurrence of the
 * inherited HighlightText becomes a run bound to the highlight background, foreground and font
 * weight. A change to either TextSource or HighlightText rebuilds the inlines. Text is guarded by
 * a change callback that throws unless the change happens inside UpdateInlines, whose counter
 * marks a rebuild in progress. Because HighlightText inherits, setting it on a container
 * highlights matches in every HighlightTextBlock below it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// A <see cref="TextBlock"/> that highlights text.
    /// </summary>
    public class HighlightTextBlock : TextBlock
    {
        /// <summary>
        /// Specifies text to highlight.
        /// </summary>

        public static readonly DependencyProperty HighlightTextProperty;

        public static readonly DependencyProperty TextSourceProperty;

        public static readonly DependencyProperty HighlightBackgroundProperty;

        public static readonly DependencyProperty HighlightForegroundProperty;

        public static readonly DependencyProperty HighlightFontWeightProperty;

        static HighlightTextBlock()
        {
            // Throws whenever Text changes outside UpdateInlines, where the counter is zero.
            static void OnTextChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
            {
                if (target is HighlightTextBlock htb && htb._textUpdateCount is 0)
                {
                    throw new NotSupportedException($"Setting {nameof(HighlightTextBlock)}.{nameof(TextBlock.Text)} directly is not supported.  Instead, use {nameof(Controls.HighlightTextBlock)}.{nameof(TextSource)}");
                }
            };

            // Attached and inheriting, with an empty default, so nothing is highlighted until an
            // ancestor or the block itself sets it.
            HighlightTextProperty = DependencyProperty.RegisterAttached(
                "HighlightText", typeof(string), typeof(HighlightTextBlock),
                new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.Inherits,
                new PropertyChangedCallback(OnInlinesInvalidated)));

            // Registered with no default value, so TextSource starts as null.
            TextSourceProperty = DependencyProperty.Register(nameof(TextSource), typeof(string), typeof(HighlightTextBlock),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnInlinesInvalidated)));

            HighlightBackgroundProperty = DependencyProperty.Register(nameof(HighlightBackground), typeof(Brush), typeof(HighlightTextBlock));

            HighlightForegroundProperty = DependencyProperty.Register(nameof(HighlightForeground), typeof(Brush), typeof(HighlightTextBlock));

            HighlightFontWeightProperty = DependencyProperty.Register(nameof(HighlightFontWeight), typeof(FontWeight), typeof(HighlightTextBlock),
                new FrameworkPropertyMetadata(FontWeights.Normal));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(HighlightTextBlock),
                new FrameworkPropertyMetadata(typeof(HighlightTextBlock)));

            TextBlock.TextProperty.OverrideMetadata(typeof(HighlightTextBlock),
                new FrameworkPropertyMetadata(OnTextChanged));
        }

        /// <summary>
        /// Incremented at the start of UpdateInlines and decremented in its finally block. It is
        /// therefore nonzero exactly while a rebuild runs, even if the rebuild throws.
        /// </summary>
        private int _textUpdateCount;

        public static string GetHighlightText(UIElement element) => (string)element.GetValue(HighlightTextProperty);
        public static void SetHighlightText(UIElement element, string value) => element.SetValue(HighlightTextProperty, value);

        public string TextSource
        {
            get => (string)GetValue(TextSourceProperty);
            set => SetValue(TextSourceProperty, value);
        }

        /// <summary>
        /// Specifies highlight background.  <see cref="SystemColors.HighlightBrush"/> will give default behavior.
        /// </summary>

        public Brush HighlightBackground
        {
            get => (Brush)GetValue(HighlightBackgroundProperty);
            set => SetValue(HighlightBackgroundProperty, value);
        }

        /// <summary>
        /// Specifies highlight foreground.  <see cref="SystemColors.HighlightTextBrush"/> will give default behavior.
        /// </summary>

        public Brush HighlightForeground
        {
            get => (Brush)GetValue(HighlightForegroundProperty);
            set => SetValue(HighlightForegroundProperty, value);
        }

        /// <summary>
        /// Specifies <see cref="FontWeight"/> of highlighted text.
        /// </summary>

        public FontWeight HighlightFontWeight
        {
            get => (FontWeight)GetValue(HighlightFontWeightProperty);
            set => SetValue(HighlightFontWeightProperty, value);
        }

        private static void OnInlinesInvalidated(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (target is HighlightTextBlock htb)
            {
                htb.UpdateInlines();
            }
        }

        private void UpdateInlines()
        {
            ++_textUpdateCount;

            try
            {
                var sourceText = TextSource;
                var inlines = Inlines;
                var ht = GetHighlightText(this);

                // An empty highlight must skip this branch, because IndexOf with an empty string
                // returns current and the loop would never advance.
                if (sourceText is not null && !string.IsNullOrEmpty(ht))
                {
                    // Text is first set to the whole source, which the counter allows, and then
                    // the inlines are cleared and rebuilt piece by piece.
                    Text = sourceText;
                    inlines.Clear();
                    var current = 0;
                    // With source "Banana" and highlight "an", matches at 1 and 3 give the runs
                    // "B", "an", "an" and a trailing "a". Highlighted runs keep the source's
                    // casing, because they are cut from sourceText.
                    var index = sourceText.IndexOf(ht, current, StringComparison.OrdinalIgnoreCase);
                    while (index >= 0)
                    {
                        if (current < index)
                        {
                            Inlines.Add(new Run(sourceText.Substring(current, index - current)));
                        }
                        var run = new Run(sourceText.Substring(index, ht.Length));
                        // Each highlighted run binds to this control's properties rather than
                        // copying them, so later brush or weight changes restyle the existing runs
                        // without a rebuild.
                        run.SetBinding(TextElement.BackgroundProperty, new Binding()
                        {
                            Source = this,
                            Path = new PropertyPath(HighlightBackgroundProperty)
                        });
                        run.SetBinding(TextElement.ForegroundProperty, new Binding()
                        {
                            Source = this,
                            Path = new PropertyPath(HighlightForegroundProperty)
                        });
                        run.SetBinding(TextElement.FontWeightProperty, new Binding()
                        {
                            Source = this,
                            Path = new PropertyPath(HighlightFontWeightProperty)
                        });
                        Inlines.Add(run);
                        // The search resumes after the match, so matches never overlap. For
                        // example, "aaa" with "aa" highlights only the first two characters.
                        current = index + ht.Length;
                        index = sourceText.IndexOf(ht, current, StringComparison.OrdinalIgnoreCase);
                    }

                    // Adds any text after the last match as a plain run.
                    if (current < sourceText.Length)
                    {
                        Inlines.Add(new Run(sourceText.Substring(current, sourceText.Length - current)));
                    }
                }
                else
                {
                    // Without a source or a highlight the inlines are cleared and Text gets the
                    // source, which may be null.
                    inlines.Clear();
                    Text = sourceText;
                }
            }
            finally
            {
                --_textUpdateCount;
            }
        }
    }
}
