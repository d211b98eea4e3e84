using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;

namespace MiriRa.Expression
{
    /// <summary>
    /// Represents the syntax language for expressions.
    /// </summary>
    public class Language : SyntaxLanguage
    {
        /// <summary>
        /// Registers the lexer and parser under the language key "ExpressionBuilder".
        /// </summary>
        public Language(Lexer lexer, Parser parser) : base("ExpressionBuilder")
        {
            this.RegisterLexer(lexer);
            this.RegisterParser(parser);
        }
    }
}
