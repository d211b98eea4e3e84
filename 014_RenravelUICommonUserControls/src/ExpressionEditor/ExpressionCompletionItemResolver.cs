/*
 * Supplies completion items for an expression editor from the inherited variable collection and
 * keyword list. A token resolves either as a static enumeration variable or as a member. A match
 * yields that variable's or type's members. Otherwise the result is every distinct variable name
 * plus the keywords. SetLookup changes which members a matched variable offers, so it must be
 * called before retrieval.
 */
using System.Collections.Generic;
using System.Linq;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;
using Renravel.UI.Common.UserControls.SyntaxEditor;

namespace Renravel.UI.Common.UserControls.ExpressionEditor
{
	public class ExpressionCompletionItemResolver : VariableCompletionItemResolver
	{
		/// <summary>
		/// When true, nested variable members are offered as completions; when false they are
		/// filtered out of member lists.
		/// </summary>
		private bool _isLookup;

		public ExpressionCompletionItemResolver(string[] keywords)
			: base(keywords)
		{
		}

		public void SetLookup(bool isLookup)
		{
			_isLookup = isLookup;
		}

		public override bool CanCompleteStatement(string tokenText, IOperatingContext operatingContext)
		{
			return CanCompleteStatement(tokenText, false);
		}

		public override IEnumerable<IRenravelExpressionCompletionItem> RetrieveCompletionItems(string tokenText, IOperatingContext operatingContext)
		{
			return RetrieveCompletionItems(tokenText, false, operatingContext);
		}

		public override IEnumerable<IRenravelExpressionCompletionItem> RetrieveCompletionItems(string tokenText, bool isEnum, IOperatingContext operatingContext)
		{
			if (null == this.VariableDefinitionCollection)
			{
				return Enumerable.Empty<IRenravelExpressionCompletionItem>();
			}
			if (isEnum)
			{
				IVariableDefinition enumSourceVariable = this.VariableDefinitionCollection.GetStaticVariable(tokenText);
				if (null != enumSourceVariable && IsAvailableEnumerationType(enumSourceVariable.DataType))
				{
					ITypeDefinition resolvedEnumType = TypeDefinitionService.Current.FindMostExtendedVersion(enumSourceVariable.DataType, operatingContext);
					// A differing Id means a more extended version of the enumeration exists in
					// this operating context, so its members replace the variable's own.
					if (resolvedEnumType.Id != enumSourceVariable.DataType.Id)
					{
						return ((ITypeMemberContainer)resolvedEnumType).Members.Select(CreateCompletionItem).ToList();
					}
					return enumSourceVariable.Members.Where(variable => !variable.DataType.Classification.HasFlag(TypeDefinitionClassification.ConstSimple)).Select(CreateCompletionItem).ToList();
				}
			}
			else
			{
				IBasicVariableDefinition foundVariable = this.VariableDefinitionCollection.Searcher.FindMember(tokenText);
				if (null != foundVariable)
				{
					// Enumeration variables with an available type are not expanded here and fall
					// through to the general name list below.
					if (!foundVariable.DataType.IsEnum() || !IsAvailableEnumerationType(foundVariable.DataType))
						return foundVariable.Members.Where(o => !o.DataType.Classification.HasFlag(TypeDefinitionClassification.ConstSimple) && (_isLookup || !(o is IVariableDefinition variable) || !variable.Classification.HasFlag(VariableClassificationType.Nested))).Select(CreateCompletionItem).ToList();
				}
				// Reached when the token matches no member or matches an available enumeration; a
				// name shared by several variables appears once.
				var completionItems = this.VariableDefinitionCollection.Select(variableDefinition => variableDefinition.MemberName).Distinct().Select(CompletionItems.Property).ToList();
				completionItems.AddRange(Keywords.Select(CompletionItems.Keyword));
				return completionItems;
			}
			// Only reached in the enum branch when no static variable matches or its type is not
			// an available enumeration.
			return Enumerable.Empty<IRenravelExpressionCompletionItem>();
		}
	}
}
