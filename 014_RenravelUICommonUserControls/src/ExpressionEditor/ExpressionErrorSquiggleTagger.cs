/*
 * Draws syntax-error squiggles in a SyntaxEditor document from a parse-error list that the owner
 * assigns. The static constructor registers a green style for the Warning classification once, on
 * first use of the type. GetTags turns each error's start and end character offsets into a tagged
 * range.
 */
using System.Collections.Generic;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;
using System.Windows.Media;

namespace Renravel.UI.Common.UserControls.ExpressionEditor
{
	public class ExpressionErrorSquiggleTagger : TaggerBase<ISquiggleTag>
	{
		static ExpressionErrorSquiggleTagger()
		{
			AmbientHighlightingStyleRegistry.Instance.Register(ClassificationTypes.Warning, new HighlightingStyle(Colors.Green));
		}

		public ExpressionErrorSquiggleTagger(ICodeDocument document)
			: base("ActiproPatternBasedSquiggle", null, document, true)
		{
		}

		public override IEnumerable<TagSnapshotRange<ISquiggleTag>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter)
		{
			foreach (TextSnapshotRange snapshotRange in snapshotRanges)
			{
				// Squiggles appear only while the document holds LL parse data and Errors has been
				// assigned; otherwise nothing is yielded.
				if (Document.ParseData is ILLParseData && Errors != null)
				{
					foreach (IParseError error in Errors)
					{
						// Error offsets are used as plain character positions in the snapshot of
						// the range being tagged.
						yield return new TagSnapshotRange<ISquiggleTag>(new TextSnapshotRange(snapshotRange.Snapshot, error.PositionRange.StartPosition.Character, error.PositionRange.EndPosition.Character), new SquiggleTag { ClassificationType = ClassificationTypes.SyntaxError });
					}
				}
			}
		}

		/// <summary>
		/// Null means no squiggles; a new list takes effect the next time tags are requested.
		/// </summary>
		public List<IParseError> Errors { get; set; }
	}
}
