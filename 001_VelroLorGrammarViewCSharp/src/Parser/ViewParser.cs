/*
 * Configures the shared View parser base for whole View sources by setting the build name and the
 * ".vil" file extension; all parsing behaviour comes from the base.
 */
using VelroLor.Grammar.Common.Parser;
using VelroLor.Grammar.View.CSharp.Writer.BaseClass;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.View.CSharp;
using VelroLor.Grammar.View.CSharp.Grammar;
using VelroLor.Grammar.View.Grammar;

namespace VelroLor.Grammar.View.CSharp.Parser {
    /// <summary>
    /// Sealed, unlike ViewElementParser, so nothing can derive from it.
    /// </summary>
    public sealed class ViewParser : ViewParserBase {
        public ViewParser() {
            BuildName = "View";
            FileExtension = ".vil";
        }
    }
}
