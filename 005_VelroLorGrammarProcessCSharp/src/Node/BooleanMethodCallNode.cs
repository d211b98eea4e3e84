/*
 * Renders a named boolean test in three forms: C# source, a readable form that keeps the method
 * name, and a C# string.Format call. The test can be a null check, a last-item check, a
 * validation-error check, or a nested text or nullable comparison. Each method branches on
 * BooleanMethodName or on which child node is set. The comparison cases hand the work to the
 * matching child node, while the other cases read at most QualifiedNameNode.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class BooleanMethodCallNode : global::VelroLor.Grammar.Process.Node.BooleanMethodCallNode
    {
        /// <summary>
        /// A BooleanMethodName with no matching case leaves the writer empty, so the method returns
        /// an empty string.
        /// </summary>
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var Source = new StringWriter();
            switch (BooleanMethodName)
            {
                case "IsMissing":
                    // The qualified name goes through Remove("?") before the null comparison. The
                    // error-check cases below use the name unchanged.
                    Source.Write("{0} == null", QualifiedNameNode.FullyQualifiedName.Remove("?"));
                    break;
                case "IsNotMissing":
                    Source.Write("{0} != null", QualifiedNameNode.FullyQualifiedName.Remove("?"));
                    break;
                case "IsOnLastItem":
                    // The last-item tests read no operand; they write the $$LoopIndex$$ and
                    // $$ListCount$$ tokens as literal text.
                    Source.Write("$$LoopIndex$$ == $$ListCount$$.Count");
                    break;
                case "IsNotOnLastItem":
                    Source.Write("$$LoopIndex$$ != $$ListCount$$.Count");
                    break;
                case "ContainsError":
                    Source.Write("ValidationResult.ContainsError( {0} )", QualifiedNameNode.FullyQualifiedName);
                    break;
                case "ContainsNoError":
                    Source.Write("!ValidationResult.ContainsError( {0} )", QualifiedNameNode.FullyQualifiedName);
                    break;
                case "CaseInsensitiveCompare":
                    // The child's ItemName is set from this node before the child generates
                    // source, so the child can prefix its first operand with the item name. The
                    // child is cast to AstNodeBase<SourceCodeContext> to reach its GenerateSource.
                    var CaseInsensitiveCompareNode = base.CaseInsensitiveCompareNode as Common.Node.AstNodeBase<SourceCodeContext>;
                    this.CaseInsensitiveCompareNode.ItemName = ItemName;
                    Source.Write(CaseInsensitiveCompareNode.GenerateSource(sourceCodeContext));
                    break;
                case "TextNullableEquals":
                    var TextNullableEqualsNode = base.TextNullableCompareMethodCallNode as Common.Node.AstNodeBase<SourceCodeContext>;
                    this.TextNullableCompareMethodCallNode.ItemName = ItemName;
                    Source.Write(TextNullableEqualsNode.GenerateSource(sourceCodeContext));
                    break;
                // The name matched here is PrimitiveNullableEqualsNode, and it selects the
                // NullableCompareMethodCallNode child.
                case "PrimitiveNullableEqualsNode":
                    var PrimitiveNullableEqualsNode = base.NullableCompareMethodCallNode as Common.Node.AstNodeBase<SourceCodeContext>;
                    NullableCompareMethodCallNode.ItemName = ItemName;
                    Source.Write(PrimitiveNullableEqualsNode.GenerateSource(sourceCodeContext));
                    break;
            }

            return Source.ToString();
        }

        /// <summary>
        /// Checks the children in a fixed order and returns the first set one's text:
        /// case-insensitive compare, then text nullable compare, then nullable compare. With no
        /// child set, IsMissing on Order.Total gives "IsMissing( Order.Total )", and without a
        /// qualified name the result is just the method name.
        /// </summary>
        public override string RetreiveIl(SourceCodeContext sourceCodeContext)
        {
            if (CaseInsensitiveCompareNode != null)
            {
                var CaseInsensitiveCompareNode = this.CaseInsensitiveCompareNode as global::VelroLor.Grammar.Process.Node.TextCompareNode;
                return CaseInsensitiveCompareNode.RetreiveIl(sourceCodeContext);
            }

            if (TextNullableCompareMethodCallNode != null)
            {
                var TextNullableCompareMethodCallNode = this.TextNullableCompareMethodCallNode as global::VelroLor.Grammar.Process.Node.TextCompareNode;
                return TextNullableCompareMethodCallNode.RetreiveIl(sourceCodeContext);
            }

            if (NullableCompareMethodCallNode != null)
            {
                return NullableCompareMethodCallNode.RetreiveIl(sourceCodeContext);
            }

            if (QualifiedNameNode != null)
            {
                return String.Format("{0}( {1} )", BooleanMethodName, QualifiedNameNode.FullyQualifiedName);
            }

            return BooleanMethodName;
        }

        public override string GenerateSourceStringValue(SourceCodeContext sourceCodeContext)
        {
            var Source = new StringWriter();
            // Value stays empty when there is no QualifiedNameNode, so the format calls below then
            // receive an empty argument.
            string Value=String.Empty;
            
            if(QualifiedNameNode!=null){
                Value = QualifiedNameNode.FullyQualifiedName.Remove("?");
            }

            switch (BooleanMethodName)
            {
                case "IsMissing":
                    // Doubled braces come out of Write as {0}, so a name Order.Total yields
                    // string.Format( "{0} == null", Order.Total ), which fills in the value at run
                    // time.
                    Source.Write("string.Format( \"{{0}} == null\", {0} )", Value);
                    break;
                case "IsNotMissing":
                    Source.Write("string.Format( \"{{0}} != null\", {0} )", Value);
                    break;
                // These cases write the same token text as GenerateSource and are not wrapped in
                // string.Format.
                case "IsOnLastItem":
                    Source.Write("$$LoopIndex$$ == $$ListCount$$.Count");
                    break;
                case "IsNotOnLastItem":
                    Source.Write("$$LoopIndex$$ != $$ListCount$$.Count");
                    break;
                case "ContainsError":
                    Source.Write("string.Format( \"ValidationResult.ContainsError( {{0}} )\", {0} )", Value );
                    break;
                case "ContainsNoError":
                    Source.Write("string.Format( \"! ValidationResult.ContainsError( {{0}} )\", {0} )", Value);
                    break;
                // The comparison cases delegate to the child's own string-value form. Unlike in
                // GenerateSource, ItemName is not copied to the child here.
                case "CaseInsensitiveCompare":
                    var CaseInsensitiveCompareNode = this.CaseInsensitiveCompareNode as global::VelroLor.Grammar.Process.Node.TextCompareNode;
                    Source.Write(CaseInsensitiveCompareNode.GenerateSourceStringValue(sourceCodeContext));
                    break;
                case "TextNullableEquals":
                    var TextNullableCompareMethodCallNode = this.TextNullableCompareMethodCallNode as global::VelroLor.Grammar.Process.Node.TextCompareNode;
                    Source.Write(TextNullableCompareMethodCallNode.GenerateSourceStringValue(sourceCodeContext));
                    break;
                case "PrimitiveNullableEqualsNode":
                    Source.Write(NullableCompareMethodCallNode.GenerateSourceStringValue(sourceCodeContext));
                    break;
            }

            return Source.ToString();
        }
    }
}
