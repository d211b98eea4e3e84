/*
 * Base for completion resolvers that work out which member path the caret is completing and
 * whether completion data exists for it. GetCompletionSource reads the text before the caret. When
 * that text is empty or begins with a separator, it walks tokens backward to rebuild the path, and
 * its flags report whether the path follows a call or an enumeration access. HaveCompletionData
 * then looks the path up in the variable definitions supplied through SetContextData; until that
 * is called, every check returns false. Derived classes provide item retrieval and statement
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Text;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using Renravel.UI.Common.UserControls.ExpressionEditor;

namespace Renravel.UI.Common.UserControls.SyntaxEditor
{
    public abstract class VariableCompletionItemResolver : IVariableCompletionItemResolver, ICompletionItemResolver
    {
        private string[] _keywords;
        private IVariableDefinitionCollection _variableDefinitionCollection;

        protected string[] Keywords
        {
            get => _keywords;
            set => _keywords = value;
        }

        protected IVariableDefinitionCollection VariableDefinitionCollection 
        { 
            get => _variableDefinitionCollection; 
            set => _variableDefinitionCollection = value; 
        }

        protected VariableCompletionItemResolver(string[] keywords)
        {
            Keywords = keywords;
        }

        public abstract IEnumerable<IRenravelExpressionCompletionItem> RetrieveCompletionItems(string tokenText, IOperatingContext operatingContext);
        public abstract IEnumerable<IRenravelExpressionCompletionItem> RetrieveCompletionItems(string tokenText, bool isEnum, IOperatingContext operatingContext);
        public abstract bool CanCompleteStatement(string tokenText, IOperatingContext operatingContext);

        #region Methods

        public string GetCompletionSource(IEditorView editorView)
        {
            var isMethod = false;
            var isEnum = false;
            // The isMethod result is discarded here and in the next overload.
            return GetCompletionSource(editorView, out isMethod, ref isEnum);
        }

        public string GetCompletionSource(IEditorView editorView, ref bool isEnum)
        {
            var isMethod = false;
            return GetCompletionSource(editorView, out isMethod, ref isEnum);
        }

        public void SetContextData(IVariableDefinitionCollection contextData)
        {
            // A null argument keeps the previously set collection.
            if (contextData is not null)
            {
                VariableDefinitionCollection = contextData;
            }
        }

        public IRenravelExpressionCompletionItem CreateCompletionItem(IBasicVariableDefinition memberDefinition)
        {
            // Any member type other than Variable is offered as a method item.
            if (memberDefinition.MemberType != MemberType.Variable)
                return UserControls.ExpressionEditor.CompletionItems.Method(memberDefinition.MemberName);

            return UserControls.ExpressionEditor.CompletionItems.Property(memberDefinition.MemberName);
        }

        /// <summary>
        /// Delegates to HaveCompletionData, where isMethod selects whether a method or a variable
        /// member is required.
        /// </summary>
        public bool CanCompleteStatement(string tokenText, bool isMethod)
        {
            return HaveCompletionData(tokenText, isMethod);
        }

        public string GetCompletionSource(IEditorView editorView, out bool isMethod, ref bool isEnum)
        {
            isMethod = false;
            var completionTokenText = editorView.GetTextPrecedingCursor();

            // A trailing ':' marks enumeration access and a trailing '.' marks member access, and
            // both separators are trimmed. This method only ever raises isEnum and never clears
            // it, so a caller's true survives.
            var methodOrEnum = completionTokenText.EndsWith(".") || completionTokenText.EndsWith(":");
            if (methodOrEnum)
            {
                isEnum = isEnum || completionTokenText.EndsWith(":");
                completionTokenText = completionTokenText.TrimEnd('.', ':');
            }

            var reader = editorView.GetReader();

            if (completionTokenText.StartsWith(".") || completionTokenText.StartsWith(":") || completionTokenText.IsEmpty())
            {
                if (editorView.GetCurrentWordTextRange().EndOffset > 0)
                {
                    reader.GoToPreviousToken();
                    var itemsSeen = false; ;
                    var functionProcIdentified = 0;

                    // Steps back over the tokens that already make up the captured text, stopping
                    // once their concatenation equals it.
                    if (completionTokenText.StartsWith(".") || completionTokenText.StartsWith(":"))
                    {
                        reader.GoToPreviousToken();
                        var t = reader.TokenText;
                        while (reader.GoToPreviousToken())
                        {
                            t = reader.TokenText + t;
                            if (t == completionTokenText)
                            {
                                break;
                            }
                        }
                    }
                    while (reader.GoToPreviousToken())
                    {
                        // Walking backward, tokens inside parentheses are skipped by counting
                        // close and open parens, identifiers outside them are prepended, and any
                        // other token ends the walk. For tokens Foo ( 1 ) read backward, ')'
                        // raises the count and marks a method, '(' returns the count to 0, and Foo
                        // precedes it as an identifier, so itemsSeen clears and Foo is prepended.
                        if (reader.Token.Id == IlTokenId.Enumerations && completionTokenText == string.Empty)
                        {
                            isEnum = true;
                        }
                        else if (reader.Token.Id == IlTokenId.CloseParen)
                        {
                            if (completionTokenText == string.Empty) { isMethod = true; }
                            functionProcIdentified++;
                            itemsSeen = true;
                        }
                        else if (reader.Token.Id == IlTokenId.OpenParen)
                        {
                            if (functionProcIdentified > 0)
                            {
                                functionProcIdentified--;
                                if (functionProcIdentified == 0)
                                {
                                    // A balanced parenthesis group that is not preceded by an
                                    // identifier is not a call, so the walk stops there.
                                    if (reader.PeekTokenReverse().Id != IlTokenId.Identifiers) { break; }

                                    itemsSeen = false;
                                }
                            }
                        }
                        else if (!itemsSeen)
                        {
                            if (reader.Token.Id == IlTokenId.Identifiers || reader.Token.Id == IlTokenId.QuotedIdentifiers)
                            {
                                completionTokenText = reader.TokenText + completionTokenText;
                            }
                            else
                                break;
                        }
                    }
                }
            }

            return completionTokenText;
        }

        /// <summary>
        /// Determines whether the completion list should have items in it or can be blank
        /// </summary>
        protected bool HaveCompletionData(string tokenText, bool isMethod)
        {
            var retVal = false;
            // Without context data or a searcher, nothing can be completed.
            if (VariableDefinitionCollection is null || VariableDefinitionCollection.Searcher is null) { return false; }

            // A trailing ':' checks for a static variable with every colon removed from the name,
            // so 'Colors:' looks up 'Colors'.
            if (tokenText.EndsWith(":"))
                return VariableDefinitionCollection.GetStaticVariable(tokenText.RemoveAll(":")) is not null;

            tokenText = tokenText.TrimEnd(':', '.');
            var memberDefinition = VariableDefinitionCollection.Searcher.FindMember(tokenText);

            // Enumeration types are excluded. The member must match the requested kind and have at
            // least one child member, so 'Order' with isMethod false needs a Variable that has
            // members.
            if (memberDefinition is not null && !IsAvailableEnumerationType(memberDefinition.DataType))
            {
                if (isMethod)
                    retVal = memberDefinition.MemberType == MemberType.Method && memberDefinition.Members.Any();
                else
                    retVal = memberDefinition.MemberType == MemberType.Variable && memberDefinition.Members.Any();
            }

            return retVal;
        }

        protected bool IsAvailableEnumerationType(ITypeDefinition dataType)
        {
            if (dataType.Classification.HasAnyFlag(TypeDefinitionClassification.Enumerations, TypeDefinitionClassification.ServicesEnumerations))
                return true;

            // Other types count only when they are user-defined enum definitions.
            if (dataType is not EnumTypeDefinition enumType)
                return false;

            return enumType.IsUserDefined;
        }

        #endregion
    }
}
