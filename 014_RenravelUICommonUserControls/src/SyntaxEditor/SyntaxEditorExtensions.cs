/*
 * Helpers on an editor view that read the text around the caret and load a language definition
 * embedded as a resource. GetTextPrecedingCursor relies on FindCurrentLineCurrentWordStart to turn
 * the current word's absolute start offset into a position within the current line.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using ActiproSoftware.Text;
using ActiproSoftware.Windows.Controls.SyntaxEditor;

namespace Renravel.UI.Common.UserControls.SyntaxEditor
{
    public static class SyntaxEditorExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTextPrecedingCursor(this IEditorView view)
        {
            // A blank current word gives an empty result without any backward scan.
            if (view.GetCurrentWordText().Trim() == string.Empty)
            {
                return string.Empty;
            }

            if (view.CurrentViewLine.StartOffset == view.FindCurrentWordStart())
            {
                return view.GetCurrentWordText();
            }

            // Scans backward from the current word start over letters, digits, dots and colons,
            // and stops at the first other character. If the line text before the word is 'x =
            // Order.Items.', the result is 'Order.Items.'.
            var text = view.CurrentViewLine.Text.Substring(0, FindCurrentLineCurrentWordStart(view));
            var ret = string.Empty;

            for (var i = text.Length - 1; i >= 0; i--)
            {
                var myc = text[i];

                if (char.IsLetter(myc) || char.IsDigit(myc) || myc == '.' || myc == ':')
                {
                    ret = myc + ret;
                }
                else
                {
                    break;
                }
            }

            return ret;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int FindCurrentLineCurrentWordStart(this IEditorView view)
        {
            var myLineStart = view.CurrentViewLine.StartOffset;
            var myWordStart = view.FindCurrentWordStart();

            // A word starting on an earlier line is clamped to 0. Otherwise a line starting at 120
            // and a word at 127 give 7.
            if (myWordStart < myLineStart)
            { return 0; }

            return myWordStart - myLineStart;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ISyntaxLanguage LoadLanguageDefinitionFromResourceStream(this IEditorView view, string fileName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var name = fileName;

            // The name must match the manifest resource name exactly, and the stream is disposed
            // once loading returns.
            using var stream = assembly?.GetManifestResourceStream(name);
            if (stream is not null)
            {
                var m_Serializer = new ActiproSoftware.Text.Implementation.SyntaxLanguageDefinitionSerializer();
                return m_Serializer.LoadFromStream(stream);
            }

            // A missing resource falls back to plain text instead of throwing.
            return ActiproSoftware.Text.Implementation.SyntaxLanguage.PlainText;
        }
    }
}
