using System;

using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
	/// <summary>
	/// Represents a data lookup process node
	/// </summary>
	public class DataLookupNode : VariableOriginatingLookupNode
	{
		#region Constructor ----------

		/// <summary>
		/// creates an instance of the data lookup node class
		/// </summary>
		/// <param name="diagramContext">the process diagram context</param>
		public DataLookupNode(IProcessDiagramContext diagramContext)
			: base(diagramContext)
		{
		}

		/// <summary>
		/// creates an instance of the data lookup node class
		/// </summary>
		public DataLookupNode()
		{
		}

		#endregion Constructor ----------

		#region Public Methods

		/// <summary>
		/// See interface for details
		/// </summary>
		public override void Accept(IProcessNodeVisitor processNodeVisitor)
		{
			// Logs the failing node before rethrowing, so the visitor's exception still reaches
			// the caller unchanged.
			try
			{
				processNodeVisitor.Visit(this);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "processing data lookup node [{0}]", this);
				throw;
			}
		}

		#endregion Public Methods

		#region Public Properties

		/// <summary>
		/// See interface for details
		/// </summary>
		public override ITypeDefinition LookupMemberProviderTypeDefinition
		{
			get { return SourceTypeDefinition; }
		}

		/// <summary>
		/// See interface for details
		/// </summary>
		public override string FriendlyName
		{
			get { return "Data Lookup"; }
		}

		/// <summary>
		/// Gets the default text for this instance of the process node
		/// </summary>
		public override string DefaultNodeText
		{
			get
			{
				// Falls back to the friendly name until a target variable is set. Otherwise the
				// text is built from the result type, the variable and the criteria, e.g. "Load
				// first customer" followed by any criteria text.
				return this.TargetVariable.IsNullOrEmpty()
					? this.FriendlyName
					: string.Format("Load {0} {1}{2}", this.ResultType.RetrieveFriendlyName().ToLower(), this.TargetVariable.RetrieveFriendlyName(false), this.RetrieveCriteriaValue());
			}
		}

		/// <summary>
		/// See interface for details
		/// </summary>
		public override ITypeDefinition EffectiveDataType
		{
			get
			{
				ITypeDefinition result = null;

				// Stays null while no source type is chosen, so callers must handle a null data
				// type.
				if (this.SourceTypeDefinition != null)
				{
					// First produces the source type itself; every other result type
					// produces a list of the source type.
					if (this.ResultType == ResultType.First)
					{
						result = this.SourceTypeDefinition;
					}
					else
					{
						result = new ListTypeDefinition(this.SourceTypeDefinition);
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Gets or sets the expression to evaluate that returns the requested page number
		/// </summary>
		public IExpression PageNumber
		{
			get { return this.pageNumber; }
			set
			{
				// Skips the change notification when an equal expression is assigned again.
				if (Equals(this.pageNumber, value))
				{
					return;
				}

				this.pageNumber = value;
				this.OnPropertyChanged(nameof(PageNumber));
			}
		}

		/// <summary>
		/// Gets or sets the expression that evaluates that returns the requested number of items per page
		/// </summary>
		public IExpression PageSize
		{
			get { return this.pageSize; }
			set
			{
				if (Equals(this.pageSize, value))
				{
					return;
				}

				this.pageSize = value;
				this.OnPropertyChanged(nameof(PageSize));
			}
		}

		/// <summary>
		/// Gets or sets the complex type definition from which items are being retrieved
		/// </summary>
		public IComplexTypeDefinition SourceTypeDefinition
		{
			get { return this.sourceTypeDefinition; }
			set
			{
				if (Equals(this.sourceTypeDefinition, value))
				{
					return;
				}

				this.sourceTypeDefinition = value;
				// The lookup member provider and the effective data type both derive from the
				// source type, so their notifications are raised here as well.
				this.OnPropertyChanged(nameof(LookupMemberProviderTypeDefinition));
				this.OnPropertyChanged(nameof(EffectiveDataType));
				this.OnPropertyChanged(nameof(SourceTypeDefinition));

				// Passing the same variable as old and new refreshes the destination variable so
				// it picks up the changed data type.
				this.UpdateDestinationVariable(this.TargetVariable, this.TargetVariable);
			}
		}

		#endregion

		#region Member Fields

		private IComplexTypeDefinition sourceTypeDefinition;
		private IExpression pageNumber;
		private IExpression pageSize;
		#endregion Member Fields
	}
}
