/*
 * Validates a whole row through its binding group's first item. Unless that item is a placeholder,
 * it joins the messages of the item's failed entity validation results into one error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using MiriRa;
using MiriRa.Entity;

namespace Renravel.DataManagement.Common.View.DataEditor
{
    public class RowValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var bindingGroup = (BindingGroup)value;
            var dataEntryViewItem = bindingGroup.Items[0] as DataEntryViewItem;
            // Items that are not DataEntryViewItem, and placeholder rows, always pass.
            if (dataEntryViewItem != null && !dataEntryViewItem.IsPlaceHolder)
            {
                IEnumerable<ValidationResult> results = dataEntryViewItem.Validate();
                string errorContent = string.Empty;
                foreach (ValidationResult error in results.Where(result => !result.IsValid))
                {
                    string errorMessage = error.ErrorContent as string;
                    // Failures whose ErrorContent is not a non-empty string are skipped, so the
                    // row can still pass if none of them has a message. Messages are joined with
                    // one space, for example "A" and "B" give "A B".
                    if (errorMessage.IsNotEmpty())
                    {
                        if (errorContent.IsNotEmpty())
                        {
                            errorContent += " ";
                        }
                        errorContent += errorMessage;
                    }
                }
                if (errorContent.IsNotEmpty())
                {
                    return new ValidationResult(false, errorContent);
                }
            }
            return ValidationResult.ValidResult;
        }
    }
}
