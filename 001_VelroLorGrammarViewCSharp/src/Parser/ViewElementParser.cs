/*
 * Configures the shared View parser base for element sources by setting the build name and the
 * ".veil" file extension it handles; all parsing behaviour comes from the base.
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
    public class ViewElementParser : ViewParserBase {
        public ViewElementParser() {
            BuildName = "View Element";
            // The extension is what tells element sources apart from the ".vil" sources that
            // ViewParser handles.
            FileExtension = ".veil";
        }
    }
}
