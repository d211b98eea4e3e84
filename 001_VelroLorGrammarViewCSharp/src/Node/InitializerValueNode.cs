/*
 * Renders an initializer value by delegating to the first non-null of five child nodes, checked in
 * a fixed order, and passes the same context through. If none of the children is set, StringValue
 * is returned unchanged.
 */
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class InitializerValueNode : VelroLor.Grammar.View.Node.InitializerValueNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            // The order of these checks matters: if more than one child were set, the earlier
            // check would win.
            if (NewInstanceNode != null)
            {
                return NewInstanceNode.GenerateSource(sourceCodeContext);
            }

            if (NewListInstanceNode != null)
            {
                return NewListInstanceNode.GenerateSource(sourceCodeContext);
            }

            if (OptionDetailNode != null)
            {
                return OptionDetailNode.GenerateSource(sourceCodeContext);
            }

            if (ChoiceDetailNode != null)
            {
                return ChoiceDetailNode.GenerateSource(sourceCodeContext);
            }

            if (RetrieveAppSettingMethodCallNode != null)
            {
                return RetrieveAppSettingMethodCallNode.GenerateSource(sourceCodeContext);
            }

            return StringValue;
        }
    }
}
