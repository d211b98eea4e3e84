using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Validation;

namespace MiriRa.Process
{
	/// <summary>
	/// Base of the process node validators found by name ("&lt;node type&gt;Validator"). Besides the checks it
	/// offers, it records the variables a node reads and writes, which the process validation uses to find
	/// variables read before they are set and read-only variables that are written.
	/// </summary>
	public abstract class NodeValidatorBase : IProcessNodeValidator
	{
		public List<IVariableDefinition> ReadVariables { get; } = new List<IVariableDefinition>();

		public List<IVariableDefinition> WrittenVariables { get; } = new List<IVariableDefinition>();

		public abstract IEnumerable<ValidationResult> Validate(IProcessNode processNode);

		protected ValidationResult CreateError(IProcessNode processNode, string message)
		{
			return ValidationResult.CreateError(processNode.DiagramContext.ProcessDefinition, processNode, message);
		}

		protected ValidationResult CreateWarning(IProcessNode processNode, string message)
		{
			return ValidationResult.CreateWarning(processNode.DiagramContext.ProcessDefinition, processNode, message);
		}

		/// <summary>
		/// Reports a missing expression (when required) and the type errors found while parsing it, and records
		/// the variables it reads.
		/// </summary>
		protected IEnumerable<ValidationResult> ValidateExpression(IExpression expression, IProcessNode processNode, bool isRequired = true)
		{
			var results = new List<ValidationResult>();
			if (expression == null)
			{
				if (isRequired)
					results.Add(CreateError(processNode, "An expression must be specified."));
				return results;
			}

			if (expression.DataTypeErrors != null && expression.DataTypeErrors.Any())
			{
				results.AddRange(expression.DataTypeErrors.Select(error => CreateError(processNode, $"Invalid expression '{expression}': {error}")));
			}
			else if (expression.DataType == null || expression.DataType is InvalidTypeDefinition)
			{
				results.Add(CreateError(processNode, $"Invalid expression '{expression}'."));
			}

			ReadVariables.AddRange(ReferencedVariables(expression));
			return results;
		}

		/// <summary>
		/// Checks that a value of <paramref name="valueType"/> can be assigned to <paramref name="target"/> and
		/// records the variable written.
		/// </summary>
		protected IEnumerable<ValidationResult> ValidateAssignment(IExpression target, ITypeDefinition valueType, IProcessNode processNode, bool isOutput = false)
		{
			var results = new List<ValidationResult>();
			if (target == null)
				return results;

			if (target.DataType != null && valueType != null && !AreCompatible(target.DataType, valueType, processNode))
			{
				results.Add(CreateError(processNode, $"A value of type '{valueType}' cannot be assigned to '{target}' of type '{target.DataType}'."));
			}

			WrittenVariables.AddRange(ReferencedVariables(target).Take(1));
			return results;
		}

		/// <summary>
		/// Checks a parameter assignment: for an input the expression's value goes into the variable, for an
		/// output (<paramref name="isOutput"/>) the variable's value goes into the expression, which is then written.
		/// </summary>
		protected IEnumerable<ValidationResult> ValidateAssignment(IVariableDefinition variableDefinition, IExpression expression, IProcessNode processNode, bool isOutput = false)
		{
			var results = new List<ValidationResult>();
			if (variableDefinition == null || expression == null)
				return results;

			if (isOutput)
				return ValidateAssignment(expression, variableDefinition.DataType, processNode, true);

			if (variableDefinition.DataType != null && expression.DataType != null && !AreCompatible(variableDefinition.DataType, expression.DataType, processNode))
			{
				results.Add(CreateError(processNode, $"The expression '{expression}' of type '{expression.DataType}' cannot be assigned to '{variableDefinition.MemberName}' of type '{variableDefinition.DataType}'."));
			}

			return results;
		}

		/// <summary>
		/// A variable name starts with a letter or underscore and holds only letters, digits and underscores.
		/// </summary>
		protected IEnumerable<ValidationResult> ValidateVariableName(string variableName, IProcessNode processNode)
		{
			var results = new List<ValidationResult>();
			if (string.IsNullOrWhiteSpace(variableName))
			{
				results.Add(CreateError(processNode, "A variable name must be specified."));
			}
			else if (!(char.IsLetter(variableName[0]) || variableName[0] == '_') || !variableName.All(c => char.IsLetterOrDigit(c) || c == '_'))
			{
				results.Add(CreateError(processNode, $"'{variableName}' is not a valid variable name."));
			}

			return results;
		}

		/// <summary>
		/// Gives the expression and every expression nested in it.
		/// </summary>
		protected IEnumerable<IExpression> ExtractExpressions(IExpression expression)
		{
			var visitor = new ExpressionDecompositionVisitor();
			expression?.Accept(visitor);
			return visitor.Expressions;
		}

		protected ITypeDefinition StripNullable(ITypeDefinition typeDefinition)
		{
			return typeDefinition is NullableTypeDefinition nullableTypeDefinition ? nullableTypeDefinition.NullableItemTypeDefinition : typeDefinition;
		}

		private IEnumerable<IVariableDefinition> ReferencedVariables(IExpression expression)
		{
			return ExtractExpressions(expression).OfType<IIdentifierExpression>().Select(identifier => identifier.VariableDefinition).Where(variable => variable != null);
		}

		private static bool AreCompatible(ITypeDefinition destinationType, ITypeDefinition sourceType, IProcessNode processNode)
		{
			var processDefinition = processNode.DiagramContext.ProcessDefinition;
			return TypeDefinitionService.Current.AreDataTypesCompatible(destinationType, sourceType, processNode.OperatingContext, processDefinition.Classification);
		}
	}
}
