/*
 * Holds a name together with two expressions, Expression and UiParameters, as plain settable
 * properties with no checks; any of them may be null.
 */
namespace MiriRa.Expression
{
    public class NamedExpression
    {
        public string Name
        {
            get => this.name;
            set => this.name = value;
        }
        public IExpression Expression
        {
            get => this.expression;
            set => this.expression = value;
        }
        public IExpression UiParameters
        {
            get => this.uiParameters;
            set => this.uiParameters = value;
        }

        private string name;
        private IExpression expression;
        private IExpression uiParameters;
    }
}
