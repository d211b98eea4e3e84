/*
 * Holds one parse error as a mutable record implementing the Actipro IParseError interface, with
 * its offsets, range, description and classification set through plain properties.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Parsing;

namespace MiriRa.Expression
{
    public class RenravelParseError : IParseError
    {
        private IClassificationType _classificationType;

        private string _description;

        private int _endOffset;

        private TextPositionRange _positionRange;

        private int _startOffset;

        public IClassificationType ClassificationType
        {
            get => _classificationType;
            set => _classificationType = value;
        }

        public string Description
        {
            get => _description;
            set => _description = value;
        }

        public int EndOffset
        {
            get => _endOffset;
            set => _endOffset = value;
        }

        /// <summary>
        /// Severity is fixed: every instance reports ParseErrorLevel.Error.
        /// </summary>
        public ParseErrorLevel Level => ParseErrorLevel.Error;

        public TextPositionRange PositionRange
        {
            get => _positionRange;
            set => _positionRange = value;
        }

        public int StartOffset
        {
            get => _startOffset;
            set => _startOffset = value;
        }

        /// <summary>
        /// Leaves every field at its default; callers fill in the properties after construction.
        /// </summary>
        public RenravelParseError()
        {
        }
    }
}
