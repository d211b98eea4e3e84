/*
 * Tests the expression editor's completion resolver against two input variables. Each text goes
 * into a code document with the caret at its end. GetCompletionSource returns the expression
 * before the last dot, and CanCompleteStatement tells whether that expression has members to
 * offer.
 */
using System.Linq;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Implementation;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.UI.Common.UserControls.ExpressionEditor;
using Xunit;

namespace UI.Tests
{
    public class ExpressionCompletionTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own resolver and
        /// context data.
        /// </summary>
        private readonly ExpressionCompletionItemResolver _resolver = new ExpressionCompletionItemResolver(new ExpressionKeywordProviderService().Keywords.ToArray());

        public ExpressionCompletionTests()
        {
            // Order { Customer, Total } and Amount, as a process's variables.
            var order = new ComplexTypeDefinition("Order", new NamespaceInfo("Shop", ModelType.Entity), GuidIdentifier.NewGuid);
            order.AddMember("Customer", new TextTypeDefinition());
            // Amount is an integer with no members, unlike Order, and
            // VariablesWithoutMembersAndUnknownNamesDoNotComplete relies on that difference.
            order.AddMember("Total", new IntegerTypeDefinition());
            _resolver.SetContextData(new VariableDefinitionCollection(new[]
            {
                new VariableDefinition("Order", order, VariableType.Input),
                new VariableDefinition("Amount", new IntegerTypeDefinition(), VariableType.Input)
            }));
        }

        /// <summary>The editor's view of the text with the caret at its end; the document reads tokens with 003's expression lexer.</summary>
        private static EditorView ViewOf(string text)
        {
            var document = new CodeDocument { Language = new Language(Lexer.Current, new Parser(RenravelGrammar.Current)) };
            document.SetText(TextChangeTypes.Typing, text);
            return new EditorView(document) { CaretOffset = text.Length };
        }

        private string SourceOf(string text, out bool isMethod)
        {
            var isEnum = false;
            // isEnum starts as false, and the value the resolver leaves in it is discarded.
            return _resolver.GetCompletionSource(ViewOf(text), out isMethod, ref isEnum);
        }

        [Fact]
        public void TypedDotCompletesTheMembersOfTheVariableBeforeIt()
        {
            // As RenravelExpressionTextBox does when "." is typed.
            var source = SourceOf("Amount + Order.", out _) + ".";

            Assert.Equal("Order.", source);
            Assert.True(_resolver.CanCompleteStatement(source, false));
        }

        [Fact]
        public void VariablesWithoutMembersAndUnknownNamesDoNotComplete()
        {
            Assert.False(_resolver.CanCompleteStatement("Amount.", false));
            Assert.False(_resolver.CanCompleteStatement("Missing.", false));
            // The same "Order." that completes with false in
            // TypedDotCompletesTheMembersOfTheVariableBeforeIt gives false when the second
            // argument is true.
            Assert.False(_resolver.CanCompleteStatement("Order.", true));
        }

        [Fact]
        public void CallBeforeTheDotIsFoundThroughTheTokens()
        {
            var source = SourceOf("Amount + GetOrder(Amount, 2).", out var isMethod);

            // The arguments and parentheses are dropped, so only the called name comes back, and
            // isMethod marks it as a call.
            Assert.Equal("GetOrder", source);
            Assert.True(isMethod);
        }
    }
}
