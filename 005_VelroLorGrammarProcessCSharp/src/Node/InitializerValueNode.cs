/*
 * Turns an initializer value into C# text by checking its possible sources in a fixed order and
 * returning the first one present. A non-empty literal string is checked first, then a qualified
 * name, then each kind of expression or method-call node. Only the first match is used, so if more
 * than one is set, the earlier check wins.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class InitializerValueNode : Process.Node.InitializerValueNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            // A literal string is returned exactly as stored, with no quoting, indentation or name
            // replacement added here.
            if (StringValue.IsNotEmpty()) return StringValue;
            // A qualified name yields its fully qualified name as plain text rather than generated
            // source, so no context-based processing happens at this point.
            if (QualifiedNameNode != null) return QualifiedNameNode.FullyQualifiedName;
            // This and every later case delegate to the child node's own GenerateSource with the
            // same context, so any changes that node makes to the context reach the caller.
            if (BinaryOperatorExpressionNode != null) return BinaryOperatorExpressionNode.GenerateSource(sourceCodeContext);
            if (DataLookupMethodCallNode != null) return DataLookupMethodCallNode.GenerateSource(sourceCodeContext);
            if (ComplexDataLookupMethodCallNode != null) return ComplexDataLookupMethodCallNode.GenerateSource(sourceCodeContext);
            if (JoinDataLookupMethodCallNode != null) return JoinDataLookupMethodCallNode.GenerateSource(sourceCodeContext);
            if (EventLookupMethodCallNode != null) return EventLookupMethodCallNode.GenerateSource(sourceCodeContext);
            if (ListLookupMethodCallNode != null) return ListLookupMethodCallNode.GenerateSource(sourceCodeContext);
            if (DateMethodCallNode != null) return DateMethodCallNode.GenerateSource(sourceCodeContext);
            if (ListMethodCallNode != null) return ListMethodCallNode.GenerateSource(sourceCodeContext);
            if (DateMathMethodCallNode != null) return DateMathMethodCallNode.GenerateSource(sourceCodeContext);
            if (DecimalMethodCallNode != null) return DecimalMethodCallNode.GenerateSource(sourceCodeContext);
            if (IntegerMethodCallNode != null) return IntegerMethodCallNode.GenerateSource(sourceCodeContext);
            if (NewInstanceNode != null) return NewInstanceNode.GenerateSource(sourceCodeContext);
            if (TypeOfNode != null) return TypeOfNode.GenerateSource(sourceCodeContext);
            if (TextMethodCallNode != null) return TextMethodCallNode.GenerateSource(sourceCodeContext);
            if (EntityFactoryMethodCallNode != null) return EntityFactoryMethodCallNode.GenerateSource(sourceCodeContext);
            if (LoadResultsMethodCallNode != null) return LoadResultsMethodCallNode.GenerateSource(sourceCodeContext);
            if (RetrieveHistoryMethodCallNode != null) return RetrieveHistoryMethodCallNode.GenerateSource(sourceCodeContext);
            if (RetrieveInputParameterMethodCallNode != null) return RetrieveInputParameterMethodCallNode.GenerateSource(sourceCodeContext);
            if (EventDetailMethodCallNode != null) return EventDetailMethodCallNode.GenerateSource(sourceCodeContext);
            if (PropertyChangesMethodCallNode != null) return PropertyChangesMethodCallNode.GenerateSource(sourceCodeContext);
            if (CalendarMathMethodCallNode != null) return CalendarMathMethodCallNode.GenerateSource(sourceCodeContext);
            if (DataBindingMethodCallNode != null) return DataBindingMethodCallNode.GenerateSource(sourceCodeContext);
            if (DynamicCreateMethodCallNode != null) return DynamicCreateMethodCallNode.GenerateSource(sourceCodeContext);
            if (RetrieveAppSettingMethodCallNode != null) return RetrieveAppSettingMethodCallNode.GenerateSource(sourceCodeContext);
            if (ConvertMethodCallNode != null) return ConvertMethodCallNode.GenerateSource(sourceCodeContext);
            // An external process call is generated here like any other value, so its text is
            // placed inline where the initializer is used.
            if (ExecuteExternalProcessCallNode != null) return ExecuteExternalProcessCallNode.GenerateSource(sourceCodeContext);
            if (EncryptionMethodCallNode != null) return EncryptionMethodCallNode.GenerateSource(sourceCodeContext);
            if (RandomMethodCallNode != null) return RandomMethodCallNode.GenerateSource(sourceCodeContext);
            if (CopyMethodCallNode != null) return CopyMethodCallNode.GenerateSource(sourceCodeContext);

            // With nothing set, including an empty StringValue, the result is an empty string.
            return string.Empty;
        }
    }
}
