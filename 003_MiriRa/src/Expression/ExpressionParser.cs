/*
 * Turns expression text into a typed expression tree. The constructor builds one Language from the
 * shared lexer and a parser for the shared grammar; Parse runs it over the text, takes the
 * resulting AST and sends a fresh ExpressionDataTypeVisitor over it with the given variables and
 * operating context, storing the collected type errors on the root. The second overload adds one
 * rule for literals that are expected to be decimal.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.ServiceLocation;
using MiriRa.BoundedContext;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;
using ActiproSoftware.Text.Parsing.Implementation;
using MiriRa.VariableDefinition;
using MiriRa.TypeDefinition;

namespace MiriRa.Expression
{
	[SingletonAttribute]
	public class ExpressionParser : IExpressionParser
	{
		private readonly Language _language;

		/// <summary>
		/// Gets the singleton instance.
		/// </summary>
		/// <value>
		/// The singleton instance.
		/// </value>
		public static IExpressionParser Current
		{
			// Resolved through the service factory on each access rather than cached here.
			[MethodImpl(MethodImplOptions.NoInlining), DebuggerStepThrough]
			get { return ServiceFactory.Current.GetSingleton<IExpressionParser>(); }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:MiriRa.Expression.ExpressionParser" /> class.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ExpressionParser()
		{
			// Built once per instance and reused by every Parse call.
			this._language = new Language(Lexer.Current, new Parser(RenravelGrammar.Current));
		}

		/// <summary>
		/// Parses the specified expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <param name="variableDefinitionCollection">The variable definitio ncollection.</param>
		/// <param name="operatingContext">The operating context.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public MiriRa.Expression.IExpression Parse(string expression, IVariableDefinitionCollection variableDefinitionCollection, IOperatingContext operatingContext)
		{
			try
			{
				// Null or empty text yields null without invoking the parser.
				if (String.IsNullOrEmpty(expression))
				{
					return null;
				}

				ParseRequest parseRequest = new ParseRequest("SolvatroExpression", new StringTextBufferReader(expression), this._language, new ParseTarget());
				LLParseData parseData = (LLParseData)this._language.GetParser().Parse(parseRequest);
				// A null parse result or a null AST both end in a null return.
				if (null != parseData)
				{
					MiriRa.Expression.IExpression result = (MiriRa.Expression.IExpression)parseData.Ast;
					if(null != result)
					{
						// A new visitor per call keeps the error lists of different expressions
						// apart.
						ExpressionDataTypeVisitor dataTypeVisitor = new ExpressionDataTypeVisitor(operatingContext);
						dataTypeVisitor.SetContextData(variableDefinitionCollection);
						result.Accept(dataTypeVisitor);
						// The root gets the visitor's own list, which holds the messages of every
						// node.
						result.DataTypeErrors = dataTypeVisitor.ErrorMessages;

						return result;
					}
				}

				return null;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "parsing expression [{0}]", new Object[] { expression });
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public MiriRa.Expression.IExpression Parse(string expression, IVariableDefinitionCollection variableDefinitionCollection, ITypeDefinition expectedDataType, IOperatingContext operatingContext)
		{
			try
			{
				MiriRa.Expression.IExpression result = this.Parse(expression, variableDefinitionCollection, operatingContext);

				// Only a whole-expression integer literal is rewritten: with a decimal expected,
				// text "5" becomes "5.0", which the literal rule types as decimal; "5 + 1" or
				// "5.0" is kept as first parsed. In the rewritten case the text is parsed twice.
				if (expectedDataType is DecimalTypeDefinition && result is ILiteralExpression && result.DataType is IntegerTypeDefinition)
				{
					result = this.Parse(expression + ".0", variableDefinitionCollection, operatingContext);
				}

				return result;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "parsing expression [{0}]", new Object[] { expression });
				throw;
			}
		}
	}
}
