/*
 * Maps short editor names to editor classes found in this assembly. The lookup table is built once
 * in the static constructor and is then only read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;

namespace Renravel.UI.View.ViewEditorCommon
{
    public static class ViewFieldEditorFactory
    {
        private static readonly Dictionary<string, Type> _viewFieldEditorsByTypeName;

        static ViewFieldEditorFactory()
        {
            // Every type whose name ends in "ViewFieldEditor" is keyed by its simple name. If two
            // such types shared a name, ToDictionary would throw and the type initializer would
            // fail.
            _viewFieldEditorsByTypeName =
                typeof(ViewFieldEditorFactory).Assembly.GetTypes().Where(type => type.Name.EndsWith("ViewFieldEditor")).
                    ToDictionary(entry => entry.Name);
        }

        public static ViewFieldEditorBase Create(string editorTypeName)
        {
            try
            {
                // "IntegerTextBox" looks up "IntegerTextBoxViewFieldEditor". An unknown name
                // returns null. Activator.CreateInstance needs a public parameterless constructor.
                if (_viewFieldEditorsByTypeName.TryGetValue(editorTypeName + "ViewFieldEditor", out Type type))
                {
                    return (ViewFieldEditorBase) Activator.CreateInstance(type);
                }

                return null;
            }
            catch (Exception e)
            {
                // Creation errors are logged with the requested name and then rethrown unchanged.
                e.LogException("creating a field editor [{0}]", editorTypeName);
                throw;
            }
        }
    }
}
