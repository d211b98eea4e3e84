/*
 * Decides whether a candidate refers to one data transfer definition or to one of its descendants,
 * and classifies the match as Self, Descendant, Runtime or InheritedRuntime. It compares
 * candidates as data transfer definitions, as type definitions through their inner type, or as
 * member names checked against root properties. The descendant sets, the data transfer's type
 * definition and its root properties are each computed on first use from the current services.
 * They are then cached for the criterion's lifetime, so later model changes are not seen. Every
 * public check logs its failure with the criterion and rethrows it.
 */
namespace MiriRa.Refactoring
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Renravel.Common;
	using Renravel.Common.Attribute;
	using Renravel.Common.Utility;
	using MiriRa.BoundedContext;
	using MiriRa.DataTransfer;
	using MiriRa.Entity;
	using MiriRa.TypeDefinition;
    
	public class DataTransferUsageSearchCriterion : SearchCriterion
	{
		/// <summary>
		/// Each of these caches stays null until its property is first read.
		/// </summary>
		private HashSet<EntityDefinitionProperty> dataTransferRootProperties;
		private ITypeDefinition dataTransferTypeDefinition;
		private HashSet<IDataTransferDefinition> descendentDataTransfers;
		private HashSet<ITypeDefinition> descendantTypes;

		public IDataTransferDefinition DataTransferToFind { get; private set; }
		public IOperatingContext OperatingContext { get; private set; }
		
		protected HashSet<IDataTransferDefinition> DescendantDataTransfers
		{
			// Descendants are fetched once through the operating context and copied into a hash
			// set, which gives constant-time Contains in IsMatch.
			get => this.descendentDataTransfers ?? (this.descendentDataTransfers = DataTransferDefinitionService.Current.FindDescendants(this.DataTransferToFind, this.OperatingContext).ToHashSet());
		}
		
		protected HashSet<ITypeDefinition> DescendantTypes
		{
			// Reading this may also trigger the DataTransferTypeDefinition lookup, since that
			// property supplies the root of the descendant search.
			get => this.descendantTypes ?? (this.descendantTypes = TypeDefinitionService.Current.FindDescendants(this.DataTransferTypeDefinition, this.OperatingContext).ToHashSet());
		}

		protected HashSet<EntityDefinitionProperty> DataTransferRootProperties
		{
			get
			{
				if(this.dataTransferRootProperties is null)
				{
					// Each property is mapped to the root that FindRootProperty returns, and only
					// roots owned by the searched data transfer are kept, so roots owned by
					// another definition never match a member name.
					IEnumerable<EntityDefinitionProperty> rootProperties = this.DataTransferToFind.Properties.Select(currentProperty => currentProperty.FindRootProperty()).Where(this.MatchesFoundProperty);
					this.dataTransferRootProperties = new HashSet<EntityDefinitionProperty>(rootProperties);
				}

				return this.dataTransferRootProperties;
			}
		}

		protected ITypeDefinition DataTransferTypeDefinition
		{
			get
			{
				return this.dataTransferTypeDefinition ?? (this.dataTransferTypeDefinition = TypeDefinitionService.Current.FindById(this.DataTransferToFind.Id));
			}
		}
		
		public DataTransferUsageSearchCriterion(IDataTransferDefinition dataTransferToFind, [NotNull] IOperatingContext operatingContext)
		{
			// Both arguments are required up front because every lazy lookup depends on them.
			Guard.NullArgument(dataTransferToFind, nameof(dataTransferToFind));
			Guard.NullArgument(operatingContext, nameof(operatingContext));
			
			this.DataTransferToFind = dataTransferToFind;
			this.OperatingContext = operatingContext;
		}

		public bool IsMatch(IDataTransferDefinition dataTransferDefinition, UsageLocationType locationType, out UsageType usageType)
		{
			try
			{
				Guard.NullArgument(dataTransferDefinition, nameof(dataTransferDefinition));
				
				usageType = UsageType.None;

				// A match at a data transfer definition location is reported as Self or
				// Descendant; every other location falls through to the runtime classification
				// below.
				if(locationType == UsageLocationType.DataTransferDefinition)
				{
					if(this.DataTransferToFind.Equals(dataTransferDefinition))
					{
						//Direct match
						
						usageType = UsageType.Self;
						return true;
					}
					else if(!this.DataTransferToFind.Equals(dataTransferDefinition)
						&& this.DescendantDataTransfers.Contains(dataTransferDefinition))
					{
						//Inherited match
						
						usageType = UsageType.Descendant;
						return true;
					}
					
					return false;
				}
				
				// Here the descendant set is loaded even for the searched definition itself, and a
				// candidate found in that set is reported InheritedRuntime.
				bool isInherited = this.DescendantDataTransfers.Contains(dataTransferDefinition);
				
				if(this.DataTransferToFind.Equals(dataTransferDefinition) || isInherited)
				{
					//Direct match

					usageType = isInherited ? UsageType.InheritedRuntime : UsageType.Runtime;
					return true;
				}
				
				return false;
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining if criterion [{0}] is matched", this);
				throw;
			}
		}
		
		public bool IsMatch(ITypeDefinition typeDefinition, out UsageType usageType, out IDataTransferDefinition matchingDataTransferDefinition)
		{
			try
			{
				Guard.NullArgument(typeDefinition, nameof(typeDefinition));

				matchingDataTransferDefinition = null;
				usageType = UsageType.None;
				
				// The comparison uses the candidate's inner type definition rather than the
				// candidate itself.
				ITypeDefinition innerTypeDefinition = typeDefinition.InnerTypeDefinition;
				
				bool isInherited = this.DescendantTypes.Contains(innerTypeDefinition);
			
				if(Equals(innerTypeDefinition, this.DataTransferTypeDefinition) || isInherited)
				{
					//Direct match

					usageType = isInherited ? UsageType.InheritedRuntime : UsageType.Runtime;
					// This stays null when the inner type's model definition is not a data
					// transfer definition, even though the method returns true.
					matchingDataTransferDefinition = typeDefinition.InnerTypeDefinition.ModelDefinition as IDataTransferDefinition;
					return true;
				}
				
				return false;
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining if criterion [{0}] is matched", this);
				throw;
			}
		}
		
		/// <summary>
		/// Checks if a candidate type definition is an exact match on the name and type of what we are looking to match
		/// </summary>
		public bool IsExplicitMatch(ITypeDefinition typeDefinition)
		{
			try
			{
				Guard.NullArgument(typeDefinition, nameof(typeDefinition));

				// Unlike IsMatch, descendant types are ignored here, so only the searched type
				// itself counts.
				return Equals(typeDefinition.InnerTypeDefinition, this.DataTransferTypeDefinition);
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining if criterion [{0}] is explicitly matched", this);
				throw;
			}
		}

		public bool IsMemberMatch(string memberName)
		{
			try
			{
				// A name rejected by IsNotEmpty returns false before the root property set is
				// built; otherwise names are compared with ordinal, case-sensitive string
				// equality.
				return memberName.IsNotEmpty() && this.DataTransferRootProperties.Any(property => property.Name.Equals(memberName));
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining if member [{0}] is matched for criterion [{1}]", memberName, this);
				throw;
			}
		}
		
		public override string ToString()
		{
			// Used in the log messages written when one of the checks fails.
			return string.Format("DataTransferToFind: {0}", this.DataTransferToFind);
		}

		private bool MatchesFoundProperty(EntityDefinitionProperty property)
		{
			// Ownership is compared with Equals against the data transfer passed at construction.
			return Equals(property.Owner, this.DataTransferToFind);
		}
	}
}
