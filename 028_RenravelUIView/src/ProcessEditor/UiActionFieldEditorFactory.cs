/*
 * Creates UI action field editors by short name. When the class initializes, it indexes every type
 * in this assembly whose name ends in UiActionFieldEditor. Create appends that suffix to the
 * requested name and instantiates the matching type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;

namespace Renravel.UI.View.ProcessEditor
{
    public static class UiActionFieldEditorFactory
    {
        private static readonly Dictionary<string, Type> UiActionFieldEditorTypes =
            typeof(UiActionFieldEditorFactory).Assembly.GetTypes()
                .Where(type => type.Name.EndsWith("UiActionFieldEditor"))
                .ToDictionary(entry => entry.Name);

        public static UiActionFieldEditorBase Create(string editorTypeName)
        {
            try
            {
                // An unknown name returns null rather than throwing; for example, "Text" looks up
                // TextUiActionFieldEditor.
                if (UiActionFieldEditorTypes.TryGetValue(editorTypeName + "UiActionFieldEditor", out var type))
                    return (UiActionFieldEditorBase) Activator.CreateInstance(type);
                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating a UiAction field editor [{0}]", editorTypeName);
                throw;
            }
        }
    }
}
