using Renravel.Common;
using System;
using System.Reflection;
using System.ComponentModel;
using ActiproSoftware.Text.Parsing.Implementation;

namespace MiriRa.Expression
{
	/// <summary>
	/// A helper class that defines AST node IDs along with a descriptor type.
	/// </summary>
	public class AstNodeId: AstNodeIdProviderBase
	{
		/// <summary>
		/// The assignment statement.
		/// </summary>
		[Description("Assignment statement")]
		public const int ASSIGNMENT_STATEMENT = 5001;
		
		/// <summary>
		/// The binary operator expression.
		/// </summary>
		[Description("Binary operator expression")]
		public const int BINARY_OPERATOR_EXPRESSION = 5002;
		
		/// <summary>
		/// The block statement.
		/// </summary>
		[Description("Block statement")]
		public const int BLOCK_STATEMENT = 5003;
		
		/// <summary>
		/// The compilation unit.
		/// </summary>
		[Description("Compilation unit")]
		public const int COMPILATION_UNIT = 5000;
		
		/// <summary>
		/// The enumeration statement.
		/// </summary>
		[Description("Enumeration statement")]
		public const int ENUMERATION_STATEMENT = 5014;
		
		/// <summary>
		/// The expression.
		/// </summary>
		[Description("Expression")]
		public const int EXPRESSION = 5004;
		
		/// <summary>
		/// The function access expression.
		/// </summary>
		[Description("Function access expression")]
		public const int FUNCTION_ACCESS_EXPRESSION = 5005;
		
		/// <summary>
		/// The function declaration.
		/// </summary>
		[Description("Function declaration")]
		public const int FUNCTION_DECLARATION = 5006;
		
		/// <summary>
		/// The literal expression.
		/// </summary>
		[Description("Literal expression")]
		public const int LITERAL_EXPRESSION = 5007;
		
		/// <summary>
		/// The member access expession.
		/// </summary>
		[Description("Member access expression")]
		public const int MEMBER_ACCESS_EXPESSION = 5013;
		
		/// <summary>
		/// The parenthesized expression.
		/// </summary>
		[Description("Parenthesized expression")]
		public const int PARENTHESIZED_EXPRESSION = 5008;
		
		/// <summary>
		/// The return statement.
		/// </summary>
		[Description("Return statement")]
		public const int RETURN_STATEMENT = 5009;
		
		/// <summary>
		/// The simple name.
		/// </summary>
		[Description("Simple name")]
		public const int SIMPLE_NAME = 5010;
		
		/// <summary>
		/// The statement.
		/// </summary>
		[Description("Statement")]
		public const int STATEMENT = 5011;
		
		/// <summary>
		/// The variable declaration statement.
		/// </summary>
		[Description("Variable declaration statement")]
		public const int VARIABLE_DECLARATION_STATEMENT = 5012;

		/// <summary>
		/// Gets the largest ID.
		/// </summary>
		public override int MaxId
		{
			get
			{
				// ContainsId treats MinId..MaxId as a contiguous range, so a new ID must stay
				// inside it or this bound must move.
				return ENUMERATION_STATEMENT;
			}
		}

		/// <summary>
		/// Gets the smallest ID.
		/// </summary>
		public override int MinId
		{
			get
			{
				// COMPILATION_UNIT is the lowest ID even though it is declared fourth.
				return COMPILATION_UNIT;
			}
		}

		/// <summary>
		/// Determines whether an ID exists.
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <returns>true if the ID exists; otherwise, false.</returns>
		public override bool ContainsId(int id)
		{
			try
			{
				// This is a range check only, so every integer from 5000 to 5014 is accepted,
				// including any that gets no constant.
				return ((id >= this.MinId) && (id <= this.MaxId));
			}
			catch(Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining whether ID [{0}] is valid", id);
				throw;
			}
		}

		/// <summary>
		/// Gets the description for an ID.
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <returns>The description.</returns>
		public override string GetDescription(int id)
		{
			try
			{
				// Get the public static fields
				FieldInfo[] fieldInfoArray = typeof(AstNodeId).GetFields(BindingFlags.Public | BindingFlags.Static);

				// This is a linear reflection scan on every call, and the first field with a
				// matching value wins if two constants share a value.
				for (int i = 0; i < fieldInfoArray.Length; i++)
				{
					// Find when the field's value equals the ID
					if (id.Equals(fieldInfoArray[i].GetValue(null)))
					{
						// Return the single DescriptionAttribute's description, or the field name if not found
						object[] customAttributeArray = fieldInfoArray[i].GetCustomAttributes(typeof(DescriptionAttribute), false);
						
						// If the Description attribute is missing, the constant's field name is
						// used instead.
						if (customAttributeArray.Length > 0)
						{
							return ((DescriptionAttribute)customAttributeArray[0]).Description;
						}
						else
						{
							return fieldInfoArray[i].Name;
						}
					}
				}

				// This returns null for an ID that has no constant, even when ContainsId accepts
				// it.
				return null;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "getting description for ID [{0}]", id);
				throw;
			}
		}

		/// <summary>
		/// Gets the key for an ID.
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <returns>The key.</returns>
		public override string GetKey(int id)
		{
			try
			{
				// Get the public static fields
				FieldInfo[] fieldInfoArray = typeof(AstNodeId).GetFields(BindingFlags.Public | BindingFlags.Static);

				for (int i = 0; i < fieldInfoArray.Length; i++)
				{
					// Find when the field's value equals the ID
					if (id.Equals(fieldInfoArray[i].GetValue(null)))
					{
						// Return the field name
						return fieldInfoArray[i].Name;
					}
				}

				// For an unknown ID the caller receives null instead of an exception.
				return null;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "getting key for ID [{0}]", id);
				throw;
			}
		}
	}
}
