using System;
using System.Collections.Generic;
using System.Linq;

using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
	/// <summary>
	/// Create object process node
	/// </summary>
	public sealed class CreateNode : VariableOriginatorNode
	{
		#region Constructors

		/// <summary>
		/// creates an instance of the CreateNode class
		/// </summary>
		/// <param name="diagramContext">the diagram context</param>
		public CreateNode(IProcessDiagramContext diagramContext)
			: base(diagramContext)
		{

			// Connection points are created only when a diagram context is supplied. The
			// parameterless constructor leaves them out.
			this.CreateConnectionPoints();
		}

		/// <summary>
		/// creates an instance of the create node class
		/// </summary>
		public CreateNode()
		{

		}

		#endregion Constructors

		#region Public Methods

		/// <summary>
		/// See interface for details
		/// </summary>
		public override void Dispose()
		{
			try
			{
				// Removes this node as the assignment origin of its target variable before the
				// base dispose runs.
				this.DiagramContext.RemoveVariableAssignmentOrigin(this, this.TargetVariable);
				base.Dispose();
			}
			catch (Exception ex)
			{
				// Try keeps a failure in ToString from replacing the exception being logged.
				var nodeName = ExceptionLogger.Try(() => this.ToString());
				ExceptionLogger.LogException(ex, "disposing " + nodeName);
				throw;
			}
		}

		/// <summary>
		/// See interface for details
		/// </summary>
		public override void Accept(IProcessNodeVisitor processNodeVisitor)
		{
			try
			{
				processNodeVisitor.Visit(this);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "processing create node [{0}]", this);
				throw;
			}
		}

		#endregion Public Methods

		#region Protected Methods

		/// <summary>
		/// See base class for details
		/// </summary>
		protected override ITypeDefinition GetDataType()
		{
			return this.TypeDefinition;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// See interface for details
		/// </summary>
		public override string FriendlyName
		{
			get { return "Create"; }
		}

		/// <summary>
		/// Gets the default text for this instance of the process node
		/// </summary>
		public override string DefaultNodeText
		{
			get
			{
				// A type and a non-empty target variable are both needed for the descriptive text.
				// Otherwise the friendly name is shown.
				if ((this.TypeDefinition != null) && !this.TargetVariable.IsNullOrEmpty())
				{
					if (this.TypeDefinition.IsList())
					{
						var typeDef = ((ListTypeDefinition)this.TypeDefinition).ListItemTypeDefinition;

						// A dotted target, such as a member of another variable, reads "Initialize
						// a list of ..."; a plain variable reads "Create a list of ...".
						return string.Format("{0} a list of {1}", System.Convert.ToString(this.TargetVariable).Contains(".") ? "Initialize" : "Create", this.TargetVariable.RetrieveFriendlyName(false));
					}

					return string.Format("Create {0}", this.TargetVariable.RetrieveFriendlyName(false));
				}

				return this.FriendlyName;
			}
		}

		/// <summary>
		/// Gets or sets the type resource identifier
		/// </summary>
		public ITypeDefinition TypeDefinition
		{
			get { return this.typeDefinition; }
			set
			{
				if (Equals(this.typeDefinition, value))
				{
					return;
				}

				this.typeDefinition = value;
				// The text and the inner type both depend on the type definition, so they are
				// notified together, and the data type is updated afterwards.
				this.OnPropertyChanged(nameof(DefaultNodeText));
				this.OnPropertyChanged(nameof(InnerTypeDefinition));
				this.OnPropertyChanged(nameof(TypeDefinition));
				this.UpdateDataType();
			}
		}

		/// <summary>
		/// Gets or sets the class properties
		/// </summary>
		public IEnumerable<VariableAssignmentItem> Properties
		{
			get { return this.properties; }
			set
			{
				// Compares the current property value itself, so assigning the same collection
				// instance raises no notification.
				if (Equals(this.Properties, value))
				{
					return;
				}

				this.properties = value;
				this.OnPropertyChanged(nameof(Properties));
			}
		}

		/// <summary>
		/// Property that should be used to find item properties in case data type is a list
		/// </summary>
		public ITypeDefinition InnerTypeDefinition
		{
			get
			{
				if (this.TypeDefinition != null)
				{
					// For a list type the item type is returned, so properties are looked up on
					// the elements rather than on the list.
					if (this.TypeDefinition.IsList())
					{
						return ((ListTypeDefinition)this.TypeDefinition).ListItemTypeDefinition;
					}

					return this.TypeDefinition;
				}

				return null;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating that a dynamic type will be used, rather than a static type
		/// </summary>
		public bool IsDynamic
		{
			get { return this.useDynamicType; }
			set
			{
				if (this.useDynamicType == value)
				{
					return;
				}

				this.useDynamicType = value;
				this.OnPropertyChanged(nameof(IsDynamic));
			}
		}

		/// <summary>
		/// Gets or sets the dynamic type provider
		/// </summary>
		public IExpression DynamicTypeProvider
		{
			get { return this.dynamicTypeProvider; }
			set
			{
				if (Equals(this.dynamicTypeProvider, value))
				{
					return;
				}

				this.dynamicTypeProvider = value;
				this.OnPropertyChanged(nameof(DynamicTypeProvider));
			}
		}

		#endregion

		#region Private Member Fields

		private ITypeDefinition typeDefinition;
		private IEnumerable<VariableAssignmentItem> properties;
		private bool useDynamicType;
		private IExpression dynamicTypeProvider;

		#endregion
	}
}
