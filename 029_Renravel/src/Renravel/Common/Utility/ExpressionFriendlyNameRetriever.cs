/*
 * Turns a stored expression value into a short readable label. RetrieveFriendlyName converts the
 * value to text and can map known value forms to labels through GetFriendlyNameForValue and
 * GetFriendlyNameForText. It then strips any path up to an Outputs segment and renders dotted
 * paths as 'Property in Owner'. RetrieveEnumerationValue keeps the text after the last colon. The
 * helpers keep no state and test prefixes in a fixed order where the first match wins.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Renravel.Common.Utility
{
	public static class ExpressionFriendlyNameRetriever
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static String RetrieveFriendlyName<TExpression>(this TExpression expressionInContext, Boolean valueExpression = false)
		{
			return RetrieveFriendlyName(expressionInContext, valueExpression, true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static String RetrieveFriendlyName<TExpression>(TExpression expressionInContext, Boolean valueExpression, Boolean spaceBeforeUppercase)
		{
			// A null input, or one whose text form is null or empty, yields an empty string
			// instead of throwing.
			if (expressionInContext == null)
			{
				return String.Empty;
			}

			var expression = Convert.ToString(expressionInContext);

			if (String.IsNullOrEmpty(expression))
			{
				return String.Empty;
			}

			if (valueExpression)
			{
				expression = GetFriendlyNameForValue(expression);
			}

			// Numbers, including numeric results of the value mapping, are returned unchanged so a
			// decimal point is never split as a path.
			if (Double.TryParse(expression, out Double _))
			{
				return expression; // numeric
			}

			// The greedy pattern removes everything through the last '.Outputs.', so
			// 'Step.Outputs.Customer.FirstName' becomes 'Customer.FirstName'.
			expression = Regex.Replace(expression, @"^.*\.Outputs\.", String.Empty); // remove path prefix up to and including 'Outputs' literal
			
			if (expression.StartsWith("\"") && expression.EndsWith("\""))
			{
				return expression; // string constant is wrapped inside double-quote
			}

			if (!expression.Contains("."))
			{
				return spaceBeforeUppercase 
					? StringUtil.AddSpaceBeforeUppercase(expression)
					: expression;
			}

			// The last dotted segment is the property and the rest is its owner:
			// 'Order.Customer.FirstName' gives 'First Name in Order Customer' with spacing,
			// because the spaced form drops the dots first, or 'FirstName in Order/Customer'
			// without spacing.
			String property = expression.Split('.').Last().Replace(" ", String.Empty).Replace(")", String.Empty);
			var remainder = Regex.Replace(expression, @"\." + Regex.Escape(property) + @"$", String.Empty);
			remainder = spaceBeforeUppercase 
				? StringUtil.AddSpaceBeforeUppercase(remainder.Replace(".", String.Empty))
				: remainder;

			return $@"{(spaceBeforeUppercase ? StringUtil.AddSpaceBeforeUppercase(property) : property)} in {remainder.Replace(".", "/")}";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static String RetrieveEnumerationValue<TExpression>(TExpression expressionInContext)
		{
			if (expressionInContext == null)
			{
				return String.Empty;
			}

			var expression = Convert.ToString(expressionInContext);

			// 'Status:Active' yields 'Active'; with several colons only the text after the last
			// one is kept, and text without a colon is returned whole.
			return expression.Contains(":")
				? expression.Split(':').Last()
				: expression;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static String GetFriendlyNameForValue(String expression)
		{
			if (expression.StartsWith("Text."))
			{
				return GetFriendlyNameForText(expression);
			}

			if (Double.TryParse(expression, out Double _))
			{
				return expression; // numeric
			}

			if (expression.StartsWith("\""))
			{
				return expression; // return string literal 
			}

			// The last colon segment is kept without '.Description' and spaced, so
			// 'Status:OnHold.Description' gives 'On Hold'.
			if (expression.Contains(":"))
			{
				return StringUtil.AddSpaceBeforeUppercase(expression.Split(':').Last().Replace(".Description", String.Empty));
			}

			if (expression.StartsWith("AppSetting."))
			{
				// Everything from 'AppSetting.Retrieve' through the last opening parenthesis
				// becomes 'Setting(', so 'AppSetting.RetrieveString(Key)' gives 'Setting(Key)'.
				return Regex.Replace(expression, @"^AppSetting\.Retrieve.*\(", "Setting(");
			}

			if (expression.StartsWith("Calendar."))
			{
				return "Calendar Function";
			}

			if (expression.StartsWith("Decimal.") || expression.StartsWith("Integer."))
			{
				return "Numeric Function";
			}
			
			if (expression.StartsWith("Date."))
			{
				// Only the current-date forms keep their name without the prefix, so 'Date.Now'
				// gives 'Now'; other date calls get the generic label.
				return expression.StartsWith("Date.Today") || expression.StartsWith("Date.Now") || expression.StartsWith("Date.SystemDate")
					? Regex.Replace(expression, @"^Date\.", String.Empty)
					: "Date Function";
			}

			if (expression.StartsWith("Encryption."))
			{
				return "Encryption Function";
			}

			if (expression.StartsWith("Random."))
			{
				return "Random Function";
			}

			if (expression.StartsWith("Convert."))
			{
				return expression.Replace("Convert.", String.Empty);
			}

			if (expression.StartsWith("Entity."))
			{
				return expression.StartsWith("Entity.Copy")
					? "Entity Copy Function"
					: "Entity Function";
			}

			if (expression.StartsWith("File."))
			{
				return "Save File";
			}

			if (expression.StartsWith("List."))
			{
				return "List Function";
			}

			return expression;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static String GetFriendlyNameForText(String expression)
		{
			if (expression.StartsWith("Text.Concatenate"))
			{
				return "Concatenated Text";
			}

			if (expression.StartsWith("Text.GetEnumProperty"))
			{
				// All parentheses and spaces are removed, not just the outer pair, so
				// 'Text.GetEnumProperty( Status )' gives 'Status'.
				return expression.Replace("Text.GetEnumProperty", String.Empty).Replace("(", String.Empty).Replace(")", String.Empty).Replace(" ", String.Empty);
			}

			if (expression.StartsWith("Text.GetEnumDescription"))
			{
				return expression.Replace("Text.GetEnumDescription", String.Empty).Replace("(", String.Empty).Replace(")", String.Empty).Replace(" ", String.Empty);
			}

			return "Text Function";
		}
	}
}
