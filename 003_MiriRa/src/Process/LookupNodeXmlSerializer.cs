/*
 * Converts lookup process nodes to and from XML elements. Subclasses supply the Source text and
 * how it is applied, and may override node creation and validation. Deserialize creates a node,
 * applies the required Source attribute, then reads filter criteria and sort criteria. Both
 * readers use the node's LookupMemberProviderTypeDefinition, which is read only after the source
 * is set. Serialize mirrors this: it casts and validates the node, writes Source, then appends
 * CriteriaExpressions and Sort children only when their collections are non-empty. Both paths log
 * the failure with the process definition and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{

    /// <summary>
    /// Generic base shared by serializers of each LookupNode kind, so filter and sort handling is
    /// written once while the source mapping varies per subclass.
    /// </summary>
    public abstract class LookupNodeXmlSerializer<TLookupNode> : ProcessNodeXmlSerializerBase
        where TLookupNode : LookupNode
    {

        #region Construction

        protected LookupNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory) : base(processDiagramContext, processNodeFactory) { }

        #endregion

        #region Properties

        /// <summary>
        /// XML names shared by the readers and writers below, so the element and attribute names
        /// stay the same in both directions.
        /// </summary>
        protected const string ATTRIBUTE_IS_DYNAMIC = "IsDynamic";
        protected const string ATTRIBUTE_SOURCE = "Source";
        protected const string ELEMENT_CRITERIA_EXPRESSION = "CriteriaExpression";
        protected const string ELEMENT_CRITERIA_EXPRESSIONS = "CriteriaExpressions";
        protected const string ELEMENT_SORT = "Sort";
        protected const string ELEMENT_SORT_CRITERIA = "SortCriteria";

        #endregion

        #region Methods

        #region Deserialize Methods

        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                // The source must be set before the criteria are read, because both extractors use
                // the node's member type definition to resolve property names.
                var lookupNode = CreateLookupNode(ProcessDiagramContext);
                string sourceType = serializedElement.RequiredAttribute(ATTRIBUTE_SOURCE);
                SetNodeSource(lookupNode, sourceType);

                lookupNode.CriteriaCollection = ExtractCriteriaCollection(serializedElement, lookupNode.LookupMemberProviderTypeDefinition);
                // isDynamic comes back false when the element has no Sort child.
                lookupNode.SortCriteriaCollection = ExtractSortCriteriaCollection(serializedElement, lookupNode.LookupMemberProviderTypeDefinition, out bool isDynamic);
                lookupNode.IsSortCriteriaDynamic = isDynamic;

                return lookupNode;
            }
            catch (Exception ex)
            {
                // The context text is gathered through ExceptionLogger.Try, apart from the
                // original exception, which throw; then rethrows with its stack trace intact.
                string processDefinition = ExceptionLogger.Try<string>(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
                ExceptionLogger.LogException(ex, "deserializing [{0}] node on [{1}]", NodeName, processDefinition);
                throw;
            }
        }

        #endregion

        #region Serialize Methods

        public override XElement Serialize(IProcessNode node)
        {
            try
            {
                // A node of another type fails this cast; the failure goes through the same
                // log-and-rethrow path as any other error.
                TLookupNode lookupNode = (TLookupNode)node;

                // Validation runs before any XML is built, so an invalid node produces no partial
                // element.
                ValidateLookupNode(lookupNode);

                XElement nodeElement = new XElement(NodeName);
                nodeElement.SetAttributeValue(ATTRIBUTE_SOURCE, GetLookupSource(lookupNode));

                BuildCriteriaExpressionsElement(lookupNode, nodeElement);
                BuildSortElement(lookupNode, nodeElement);

                return nodeElement;
            }
            catch (Exception ex)
            {
                string processDefinition = ExceptionLogger.Try<string>(() => Convert.ToString(node.DiagramContext.ProcessDefinition));
                // The node's own string form labels the log entry here, where Deserialize uses
                // NodeName.
                string nodeSource = ExceptionLogger.Try<string>(() => Convert.ToString(node));
                ExceptionLogger.LogException(ex, "serializing [{0}] node on [{1}]", nodeSource, processDefinition);
                throw;
            }
        }

        #endregion

        #region Deserilaize Helper Methods

        protected virtual TLookupNode CreateLookupNode(IProcessDiagramContext processDiagramContext)
        {
            // Node construction goes through the factory, so subclasses get a node bound to the
            // diagram context without knowing its constructor.
            return ProcessNodeFactory.CreateNode<TLookupNode>(ProcessDiagramContext);
        }

        #endregion

        #region Serialize Helper Methods

        /// <summary>
        /// Returns the text written to the Source attribute; SetNodeSource must accept this text
        /// back for a round trip to work.
        /// </summary>
        protected abstract string GetLookupSource(TLookupNode lookupNode);

        /// <summary>
        /// Hook for subclasses to reject a node before serialization; the default accepts
        /// everything.
        /// </summary>
        protected virtual void ValidateLookupNode(TLookupNode lookupNode) { }

        #endregion

        #region Serialize and Deserialize Helper Methods

        protected abstract void SetNodeSource(TLookupNode lookupNode, string sourceType);

        /// <summary>
        /// Descendants finds the first CriteriaExpressions element at any depth, and then every
        /// CriteriaExpression beneath it at any depth, not just direct children. If the element is
        /// absent, the result is an empty list.
        /// </summary>
        protected IEnumerable<BooleanExpression> ExtractCriteriaCollection(XElement currentElement, ITypeDefinition lookupMemberProviderTypeDefinition)
        {
            List<BooleanExpression> expressionCollection = new List<BooleanExpression>();

            XElement expressionsElement = currentElement.Descendants(ELEMENT_CRITERIA_EXPRESSIONS).FirstOrDefault();
            if (expressionsElement != null)
            {
                IEnumerable<XElement> expressionElements = expressionsElement.Descendants(ELEMENT_CRITERIA_EXPRESSION);
                foreach (XElement expressionElement in expressionElements)
                {
                    BooleanExpression booleanExpression = ExtractBooleanExpression(expressionElement);
                    // For operators that take a left operand, the left side is rebuilt as a member
                    // access on the lookup type from the LeftExpression attribute. This overwrites
                    // whatever ExtractBooleanExpression set.
                    if (booleanExpression.OperatorType.UsesLeftOperand())
                    {
                        string usedPropertyName = expressionElement.OptionalAttribute("LeftExpression");
                        booleanExpression.LeftHandSideExpression = MemberAccessExpression.CreateFromTypeMember(lookupMemberProviderTypeDefinition, usedPropertyName);
                    }
                    expressionCollection.Add(booleanExpression);
                }
            }
            return expressionCollection;
        }

        protected IEnumerable<SortCriteria> ExtractSortCriteriaCollection(XElement currentElement, ITypeDefinition lookupMemberProviderTypeDefinition, out bool isDynamic)
        {
            // Assigned first so the out value is defined on every path, including when no Sort
            // element exists.
            isDynamic = false;

            List<SortCriteria> sortCriteriaCollection = new List<SortCriteria>();

            XElement sortElement = currentElement.Descendants(ELEMENT_SORT).FirstOrDefault();
            if (sortElement != null)
            {
                // A missing IsDynamic attribute reads as false.
                isDynamic = sortElement.OptionalAttribute(ATTRIBUTE_IS_DYNAMIC, false);
                IEnumerable<XElement> sortCriteriaElements = sortElement.Descendants(ELEMENT_SORT_CRITERIA);
                foreach (var sortCriteriaElement in sortCriteriaElements)
                {
                    SortCriteria sortCriteria = ExtractSortCriteria(sortCriteriaElement, lookupMemberProviderTypeDefinition);
                    sortCriteriaCollection.Add(sortCriteria);
                }
            }
            return sortCriteriaCollection;
        }

        protected SortCriteria ExtractSortCriteria(XElement currentElement, ITypeDefinition lookupMemberProviderTypeDefinition)
        {
            // With no SortOrderType attribute the order stays Ascending. If the text does not
            // parse, Enum.TryParse writes the enum's zero value over Ascending.
            string sortOrderTypeText = currentElement.OptionalAttribute("SortOrderType");
            SortOrderType sortOrderType = SortOrderType.Ascending;
            if (sortOrderTypeText != null)
            {
                Enum.TryParse(sortOrderTypeText, out sortOrderType);
            }

            string propertyName = currentElement.RequiredAttribute("PropertyName");
            IExpression propertyNameExpression;
            // A Dynamic order treats PropertyName as an expression parsed in the diagram context,
            // not as a member name of the lookup type.
            if (sortOrderType == SortOrderType.Dynamic)
            {
                // this is dynamic ... get the "node" expression
                propertyNameExpression = ProcessDiagramContext.ParseExpression(propertyName);
            }
            else
            {
                propertyNameExpression = MemberAccessExpression.CreateFromTypeMember(lookupMemberProviderTypeDefinition, propertyName);
            }

            // Convert.ToInt32 turns a missing SortPriority into 0, while non-numeric text throws a
            // FormatException.
            SortCriteria sortCriteria = new SortCriteria
            {
                PropertyName = propertyNameExpression,
                SortOrderType = sortOrderType,
                SortPriority = Convert.ToInt32(currentElement.OptionalAttribute("SortPriority"))
            };

            string dynamicOrderExpression = currentElement.OptionalAttribute("DynamicOrderExpression");
            // DynamicOrderExpression is parsed only when the attribute has text, so a missing or
            // empty attribute leaves the property unset.
            if (!dynamicOrderExpression.IsNullOrEmpty())
            {
                sortCriteria.DynamicOrderExpression = ProcessDiagramContext.ParseExpression(dynamicOrderExpression);
            }
            return sortCriteria;
        }

        protected void BuildCriteriaExpressionsElement(TLookupNode lookupNode, XElement lookupElement)
        {
            // Materialized once so the emptiness check and the loop do not enumerate the source
            // twice.
            IEnumerable<BooleanExpression> expressionCollection = lookupNode.CriteriaCollection.ToList();
            // No CriteriaExpressions element is written for an empty collection; reading such XML
            // back yields an empty list.
            if (expressionCollection.Any())
            {
                XElement expressionsElement = new XElement(ELEMENT_CRITERIA_EXPRESSIONS);
                lookupElement.Add(expressionsElement);

                foreach (BooleanExpression booleanExpression in expressionCollection)
                {
                    XElement expressionElement = new XElement(ELEMENT_CRITERIA_EXPRESSION);
                    // The base helper writes the expression's attributes.
                    // ExtractCriteriaCollection reads the LeftExpression attribute from this same
                    // element.
                    UpdateBooleanExpressionAttributes(expressionElement, booleanExpression);
                    expressionsElement.Add(expressionElement);
                }
            }
        }

        protected void BuildSortElement(TLookupNode lookupNode, XElement lookupElement)
        {
            var sortCriteriaCollection = lookupNode.SortCriteriaCollection.ToList();
            if (sortCriteriaCollection.Any())
            {
                XElement sortElement = new XElement(ELEMENT_SORT);
                // IsDynamic is written only when at least one sort criterion exists. Without a
                // Sort element, deserialization reports false.
                sortElement.Add(new XAttribute(ATTRIBUTE_IS_DYNAMIC, lookupNode.IsSortCriteriaDynamic));

                lookupElement.Add(sortElement);
                foreach (SortCriteria sortCriteria in sortCriteriaCollection)
                {
                    // Criteria with no PropertyName are skipped because the reader requires that
                    // attribute, so a Sort element can end up with no children.
                    if (sortCriteria.PropertyName != null)
                    {
                        XElement sortCriteriaElement = new XElement(ELEMENT_SORT_CRITERIA);
                        UpdateSortCriteriaAttributes(sortCriteriaElement, sortCriteria);

                        sortElement.Add(sortCriteriaElement);
                    }
                }
            }
        }

        #endregion

        #endregion

    }
}
