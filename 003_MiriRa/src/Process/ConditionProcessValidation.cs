/*
 * A validation whose error message and fix are plain strings and whose conditions are
 * BooleanConditionData items; Clone builds a standalone copy of it.
 */
using System;
using System.Collections.ObjectModel;
using Renravel.Common;
using MiriRa.Expression;
namespace MiriRa.Process {
  public class ConditionProcessValidation
      : ProcessValidation<string, BooleanConditionData> {
    public ConditionProcessValidation(
        string name,
        string errorMessage,
        string errorFix,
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

    public ConditionProcessValidation() { }

    /// <summary>
    /// Passes every setting through the full constructor, then gives the copy a new Conditions
    /// collection filled from this one, so adding or removing conditions on the copy leaves the
    /// original list unchanged.
    /// </summary>
    public override ProcessValidation<string, BooleanConditionData> Clone() {
      try {
        return new ConditionProcessValidation(
            Name,
            ErrorMessage,
            ErrorFix,
            ValidationType,
            ValidationSeverity,
            Suppress,
            IsOverridable,
            AutoOverride) {
            Conditions =
                new ObservableCollection<BooleanConditionData>(
                    Conditions)
        };
      } catch (Exception exception) {
        // Logs with the runtime type name, then rethrows.
        ExceptionLogger.LogException(
            exception,
            $"cloning {GetType().Name}");
        throw;
      }
    }
  }
}
