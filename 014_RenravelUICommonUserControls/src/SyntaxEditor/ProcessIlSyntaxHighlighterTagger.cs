/*
 * Marks IL keywords in a code document for syntax highlighting. The keywords come from a keyword
 * provider, which is created on first use for the process model type unless one is assigned.
 * GetTags joins them into one whole-word regular expression and runs it over each requested range.
 * RetrieveClassificationTags turns every match into a keyword classification tag placed in the
 * snapshot.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;
using Renravel.Common;
using Renravel.Common.Utility;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace Renravel.UI.Common.UserControls.SyntaxEditor
{
    public class ProcessIlSyntaxHighlighterTagger : TaggerBase<IClassificationTag>
    {
        #region Properties

        public virtual IlKeywordProvider KeywordProvider
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _keywordProvider ??= new IlKeywordProvider(ModelType.Process);
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _keywordProvider = value;
        }

        private IlKeywordProvider _keywordProvider;

        #endregion

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessIlSyntaxHighlighterTagger(ICodeDocument document)
            : base("DefaultSyntaxHighlighter", null, document, true)
        {
            // The style is registered in a shared singleton, not on this tagger instance.
            AmbientHighlightingStyleRegistry.Instance.Register(ClassificationTypes.Keyword, new HighlightingStyle(Color.FromArgb(255, 0, 170, 255)));
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<TagSnapshotRange<IClassificationTag>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter)
        {
            // Because this is an iterator, this check and everything below run only when the
            // caller starts enumerating the tags.
            Guard.Null(KeywordProvider);

            if (snapshotRanges is not null)
            {
                foreach (var snapshotRange in snapshotRanges)
                {
                    // The pattern is rebuilt for each range. With keywords ldarg and call it
                    // becomes \b(ldarg|call)\b, so the 'ldarg' inside 'ldarga' is not matched.
                    foreach (var tag in RetrieveClassificationTags(snapshotRange, @"\b(" + string.Join("|", KeywordProvider.Keywords) + @")\b", ClassificationTypes.Keyword))
                        yield return tag;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IEnumerable<TagSnapshotRange<IClassificationTag>> RetrieveClassificationTags(TextSnapshotRange snapshotRange, string pattern, IClassificationType classificationType, Func<string, bool> tokenValidPredicate = null)
        {
            var matches = Regex.Matches(snapshotRange.Text, pattern);
            if (matches.Count > 0)
            {
                foreach (Match match in matches)
                {
                    var classificationTag = new ClassificationTag(classificationType);

                    if (tokenValidPredicate is not null)
                    {
                        if (!tokenValidPredicate(match.Value))
                            continue;
                    }

                    // Match.Index is relative to the range text, so adding the range start offset
                    // maps it back to the snapshot. A range starting at 40 with a match at index 3
                    // gives a span starting at 43.
                    yield return new TagSnapshotRange<IClassificationTag>(TextSnapshotRange.FromSpan(snapshotRange.Snapshot, snapshotRange.StartOffset + match.Index, match.Length), classificationTag);
                }
            }
        }
        #endregion

    }
}
