using System;
using System.Xml.Linq;

using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
	/// <summary>
	/// Xml serializer for the data lookup process node
	/// </summary>
	public class DataLookupNodeXmlSerializer : VariableOriginatingLookupNodeXmlSerializer<DataLookupNode>
	{
		#region Public Properties

		/// <summary>
		/// See interface for details
		/// </summary>
		public override XName NodeName
		{
			// The element name written for this node type when it is serialized.
			get { return "DataLookupNode"; }
		}

		#endregion Public Properties


		#region Constructor ----------

		#region Constructors

		/// <summary>
		/// Creates a new instance of DataLookupNodeXmlSerializer class
		/// </summary>
		/// <param name="processDiagramContext">The process diagram context.</param>
		/// <param name="processNodeFactory">The process node factory.</param>
		/// <param name="typeDefinitionService">The type definition service</param>
		public DataLookupNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory, ITypeDefinitionService typeDefinitionService)
			: base(processDiagramContext, processNodeFactory)
		{
			this.typeDefinitionService = typeDefinitionService;
		}

		#endregion Constructors

		#endregion Constructor ----------

		#region Public Methods

		/// <summary>
		/// See interface for details
		/// </summary>
		public override XElement Serialize(IProcessNode node)
		{

			try
			{
				var xml = base.Serialize(node);

				// The cast throws for any node that is not a DataLookupNode, and the catch below
				// logs it.
				var dataLookupNode = (DataLookupNode)node;

				// The page attributes are written only when set, so an absent attribute means no
				// expression.
				if (dataLookupNode.PageSize != null)
				{
					// The expression is stored as its string form. Deserialize parses that text
					// back with ExpressionParser.
					xml.SetAttributeValue("PageSize", System.Convert.ToString(dataLookupNode.PageSize));
				}

				if (dataLookupNode.PageNumber != null)
				{
					xml.SetAttributeValue("PageNumber", System.Convert.ToString(dataLookupNode.PageNumber));
				}

				return xml;
			}
			catch (Exception ex)
			{
				// Building the log text is wrapped in Try so that a failure while describing the
				// node does not hide the original exception.
				var definition = ExceptionLogger.Try(() => System.Convert.ToString(node.DiagramContext.ProcessDefinition));
				var nodeName = ExceptionLogger.Try(() => System.Convert.ToString(node));
				ExceptionLogger.LogException(ex, "serializing [{0}] node on [{1}]", nodeName, definition);
				throw;
			}
		}

		/// <summary>
		/// See interface for details
		/// </summary>
		public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
		{
			try
			{
				// A null result from the base, or a node of another type, is returned as null
				// without reading the page attributes.
				var node = base.Deserialize(serializedElement, operatingContext) as DataLookupNode;

				if (node != null)
				{
					var pageSizeValue = serializedElement.OptionalAttribute("PageSize");

					// A missing or empty attribute leaves the page expression null, the same as
					// when it was not serialized.
					if (pageSizeValue.IsNotEmpty())
					{
						// Parsing uses the diagram's variable definitions, so variables named in
						// the expression must already be defined there.
						node.PageSize = ExpressionParser.Current.Parse(pageSizeValue, this.ProcessDiagramContext.VariableDefinitions, this.ProcessDiagramContext.OperatingContext);
					}

					var pageNumberValue = serializedElement.OptionalAttribute("PageNumber");

					if (pageNumberValue.IsNotEmpty())
					{
						node.PageNumber = ExpressionParser.Current.Parse(pageNumberValue, this.ProcessDiagramContext.VariableDefinitions, this.ProcessDiagramContext.OperatingContext);
					}

				}

				return node;
			}
			catch (Exception ex)
			{
				var definition = ExceptionLogger.Try(() => System.Convert.ToString(this.ProcessDiagramContext.ProcessDefinition));
				ExceptionLogger.LogException(ex, "deserializing [{0}] node on [{1}]", this.NodeName, definition);
				throw;
			}
		}

		#endregion

		#region Protected implementations

		/// <summary>
		/// Validates the given lookup node
		/// </summary>
		/// <param name="dataLookupNode">The lookup node to validate.</param>
		protected override void ValidateLookupNode(DataLookupNode dataLookupNode)
        {
            // Throws when the source type is null or has an empty name, or when the target
            // variable is null or empty.
            Guard.State(dataLookupNode.SourceTypeDefinition, source => (source == null) || source.Name.IsEmpty(), "The data lookup's source cannot be null.");
            Guard.State(dataLookupNode.TargetVariable, variable => (variable == null) || dataLookupNode.TargetVariable.IsNullOrEmpty(), "The data lookup's variable id cannot be null.");
        }

		/// <summary>
		/// Gets the lookup source from the given lookup node
		/// </summary>
		/// <param name="dataLookupNode">The lookup node from which the lookup source should be retrieved.</param>
		/// <returns>
		/// The lookup source from the given lookup node
		/// </returns>
		protected override string GetLookupSource(DataLookupNode dataLookupNode)
		{
			// The source is stored by the type's identifier, which SetNodeSource parses back.
			return dataLookupNode.SourceTypeDefinition.Id.Value;
		}

		/// <summary>
		/// Sets the source for the given lookup node to the given source
		/// </summary>
		/// <param name="lookupNode">The lookup node on which to set the source.</param>
		/// <param name="sourceType">The source to set on the lookup node.</param>
		protected override void SetNodeSource(DataLookupNode lookupNode, string sourceType)
		{
			// Leaves the source type null if the identifier is not found or the type found is not
			// a complex type.
			lookupNode.SourceTypeDefinition = this.typeDefinitionService.FindById(Renravel.Common.Identifiers.Identifier.Parse(sourceType)) as IComplexTypeDefinition;
		}

		#endregion

		#region Member Fields

		private readonly ITypeDefinitionService typeDefinitionService;

		#endregion Member Fields
	}
}
