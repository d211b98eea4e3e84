using System.Text.RegularExpressions;
using System.Windows;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using System.Runtime.CompilerServices;

namespace Renravel.UI.Common.UserControls.ExpressionEditor
{
    public class RenravelVariableNameExpressionTextBox : RenravelExpressionTextBox
    {
        public static readonly DependencyProperty AllowQualifiedNamesProperty = DependencyProperty.Register("AllowQualifiedNames", typeof(bool), typeof(RenravelVariableNameExpressionTextBox), new PropertyMetadata(true)); 

        /// <summary>
        /// Controls whether assigment using `qualified` names are allowed or not, defaults to `true`.
        /// </summary>
        public bool AllowQualifiedNames
        {
            get
            {
                return (bool) GetValue(AllowQualifiedNamesProperty);
            }
            set
            {
                SetValue(AllowQualifiedNamesProperty, value);
            }
        }

        public override void OnApplyTemplate()
        {
            // The regex is chosen once per template application, so changing AllowQualifiedNames
            // afterwards has no effect until the template is reapplied. Names must start with a
            // letter; the qualified form also lets dots through, so "a.b1" passes and "1a" does
            // not.
            AllowedCharactersRegex = AllowQualifiedNames ? new Regex(@"^[A-Za-z]+[A-Za-z0-9.]*$") : new Regex(@"^[A-Za-z]+[A-Za-z0-9]*$");
            base.OnApplyTemplate();
        }

        static RenravelVariableNameExpressionTextBox()
        {
            // Points the default style lookup at this type so the theme style keyed to
            // RenravelVariableNameExpressionTextBox is used instead of the base style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (RenravelVariableNameExpressionTextBox),
                new FrameworkPropertyMetadata(typeof(RenravelVariableNameExpressionTextBox)));
        }
    }
}
