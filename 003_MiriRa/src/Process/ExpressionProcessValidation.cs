/*
 * A validation whose error message and fix are IExpression values and whose conditions are
 * BooleanExpression items; Clone builds a standalone copy of it.
 */
using System;
using System.Collections.ObjectModel;
using Renravel.Common;
using MiriRa.Expression;
using Newtonsoft.Json;
namespace MiriRa.Process {
  public class ExpressionProcessValidation
      : ProcessValidation<IExpression, BooleanExpression> {
    public ExpressionProcessValidation(
        string name,
        IExpression errorMessage,
        IExpression errorFix,
        string validationType,
        string validationSeverity,
        bool suppress,
        bool isOverridable,
        bool autoOverride)
        : base(
            name,
            errorMessage,
            errorFix,
            validationType,
            validationSeverity,
            suppress,
            isOverridable,
            autoOverride) { }

    public ExpressionProcessValidation() { }

    /// <summary>
    /// Copies the settings through the full constructor and fills a fresh Conditions collection
    /// from this one, so later adds or removals on either instance do not reach the other.
    /// </summary>
    public override ProcessValidation<IExpression, BooleanExpression>
    Clone() {
      try {
        return new ExpressionProcessValidation(
            Name,
            ErrorMessage,
            ErrorFix,
            ValidationType,
            ValidationSeverity,
            Suppress,
            IsOverridable,
            AutoOverride) {
            Conditions =
                new ObservableCollection<BooleanExpression>(
                    Conditions)
        };
      } catch (Exception exception) {
        // Logs and rethrows with a bare throw so the caller still sees the original stack trace.
        ExceptionLogger.LogException(
            exception,
            "removing the specified connections");
        throw;
      }
    }
  }
}
