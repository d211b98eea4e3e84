/*
 * A subclass that adds no members and inherits all its behavior from the text box field editor
 * property mapper.
 */
using System.Runtime.CompilerServices;
namespace MiriRa.View
{
    public class AlphaNumericTextBoxViewFieldEditorPropertyMapper : TextBoxViewFieldEditorPropertyMapper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AlphaNumericTextBoxViewFieldEditorPropertyMapper()
        {
        }
    }
}
