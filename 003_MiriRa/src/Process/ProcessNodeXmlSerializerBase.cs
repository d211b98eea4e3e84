/*
 * Serves as the base for per-node-type XML serializers. It holds the diagram context and node
 * factory given at construction, leaves reading and writing of a node abstract, and supplies
 * shared helpers. ExtractBooleanExpression and UpdateBooleanExpressionAttributes are inverses over
 * the same attributes: Operator, the operand expressions the operator uses, IsOptional and
 * TypeCheckTypeId. The other helpers write sort criteria attributes and read the first CDATA
 * section under an element.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    public abstract class ProcessNodeXmlSerializerBase : IProcessNodeXmlSerializer
    {
        protected IProcessDiagramContext ProcessDiagramContext { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        protected IProcessNodeFactory ProcessNodeFactory { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public abstract XName NodeName { get; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ProcessNodeXmlSerializerBase(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory)
        {
            ProcessDiagramContext = processDiagramContext;
            ProcessNodeFactory = processNodeFactory;
        }

        public abstract IProcessNode Deserialize(XElement serializedElement, MiriRa.BoundedContext.IOperatingContext operatingContext);

        public abstract XElement Serialize(IProcessNode processNode);

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected BooleanExpression ExtractBooleanExpression(XElement expressionElement)
        {
            // Operator is read as required and converted to the enum before any operand is read,
            // because the operator decides which operands exist.
            var operatorType = expressionElement.RequiredAttribute("Operator").ToEnum<BooleanOperatorType>();

            IExpression leftExpression = null;
            // An operand the operator does not use stays null and its attribute is ignored, even
            // if present.
            if (operatorType.UsesLeftOperand())
            {
                var leftExpressionString = expressionElement.OptionalAttribute("LeftExpression");
                // A missing operand attribute passes null to ParseExpression.
                leftExpression = ProcessDiagramContext.ParseExpression(leftExpressionString);
            }

            IExpression rightExpression = null;
            if (operatorType.UsesRightOperand(true))
            {
                var rightExpressionString = expressionElement.OptionalAttribute("RightExpression");
                rightExpression = ProcessDiagramContext.ParseExpression(rightExpressionString);
            }

            // An absent IsOptional attribute reads as false, which matches the writer omitting it
            // when false.
            bool isOptional = expressionElement.OptionalAttribute("IsOptional", false);

            // The type ID is parsed only when the attribute is present; otherwise no type lookup
            // is made and the type check stays null.
            Identifier typeCheckType = expressionElement.OptionalAttribute("TypeCheckTypeId").IfNotNull(Identifier.Parse);
            ITypeDefinition typeCheckTypeDefinition = null;
            if (typeCheckType != null)
            {
                typeCheckTypeDefinition = TypeDefinitionService.Current.FindById(typeCheckType);
            }

            return new BooleanExpression(operatorType, leftExpression, rightExpression, typeCheckTypeDefinition, isOptional);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateBooleanExpressionAttributes(XElement expressionElement, BooleanExpression booleanExpression)
        {
            // Only operands used by the operator are written, mirroring which attributes
            // ExtractBooleanExpression reads back.
            if (booleanExpression.OperatorType.UsesLeftOperand())
            {
                expressionElement.SetAttributeValue("LeftExpression", Convert.ToString(booleanExpression.LeftHandSideExpression));
            }

            if (booleanExpression.OperatorType.UsesRightOperand(true))
            {
                expressionElement.SetAttributeValue("RightExpression", Convert.ToString(booleanExpression.RightHandSideExpression));
            }

            expressionElement.SetAttributeValue("Operator", Convert.ToString(booleanExpression.OperatorType));
            if (booleanExpression.IsOptional)
            {
                expressionElement.SetAttributeValue("IsOptional", Convert.ToString(booleanExpression.IsOptional));
            }

            // A null type definition passes null, which removes any TypeCheckTypeId attribute;
            // reading then yields no type check.
            expressionElement.SetAttributeValue("TypeCheckTypeId", booleanExpression.TypeCheckTypeDefinition.IfNotNull(typeDefinition => Convert.ToString(typeDefinition.Id)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateSortCriteriaAttributes(XElement sortCriteriaElement, SortCriteria sortCriteria)
        {
            sortCriteriaElement.SetAttributeValue("PropertyName", sortCriteria.PropertyName);
            sortCriteriaElement.SetAttributeValue("SortOrderType", sortCriteria.SortOrderType);
            sortCriteriaElement.SetAttributeValue("SortPriority", sortCriteria.SortPriority);

            // The dynamic order expression is written only when set; the other three attributes
            // are always written.
            if (sortCriteria.DynamicOrderExpression != null)
            {
                sortCriteriaElement.SetAttributeValue("DynamicOrderExpression", sortCriteria.DynamicOrderExpression);
            }
        }

        /// <summary>
        ///   Return value if item can be found in element else return String.Empty
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string GetCDataValue(XElement element)
        {
            // Searches all descendant nodes, not just direct children, and uses only the first
            // CDATA section found.
            XCData cdata = element.DescendantNodes().OfType<XCData>().FirstOrDefault();
            if (cdata != null)
            {
                return cdata.Value; 
            }

            return String.Empty;
        }

        /// <summary>
        ///   Attempt to retrieve the first descendant <see cref="XCData" /> object contained in the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="cDataValue">The returned cDataValue.</param>
        /// <returns><c>true</c> if a <see cref="XCData" /> could be obtained from the element, otherwise <c>false</c>.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool TryGetCDataValue(XElement element, out string cDataValue)
        {
            // Unlike GetCDataValue, this separates a missing CDATA section (false, null) from an
            // empty one (true, empty string).
            cDataValue = null;
            XCData cdata = element.DescendantNodes().OfType<XCData>().FirstOrDefault();
            if (cdata != null)
            {
                cDataValue = cdata.Value;
                return true;
            }

            return false;
        }
    }
}
