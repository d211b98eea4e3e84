#region Namespace Imports
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using Renravel.Common;
using Renravel.Common.Identifiers;
using ExceptionLogger = Renravel.Common.ExceptionLogger;
#endregion

namespace MiriRa.Refactoring
{
	/// <summary>
	/// A search criterion for searching property member usages.
	/// </summary>
	public class MemberUsageSearchCriterion : SearchCriterion
	{
		#region Fields

		readonly IOperatingContext operatingContext;
		/// <summary>
		/// Filled lazily by DescendantTypes; null means not yet looked up.
		/// </summary>
		private HashSet<ITypeDefinition> descendantTypes;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the type being searched for.
		/// </summary>
		/// <value>The type being searched for.</value>
		public ITypeDefinition OwnerType { get; private set; }

		/// <summary>
		/// Gets or sets the member name being searched for.
		/// </summary>
		/// <value>The member name being searched for.</value>
		public string MemberName { get; private set; }

		/// <summary>
		/// Gets the property id of the member to find the usages for.
		/// </summary>
		/// <value>The member id.</value>
		public Identifier MemberId { get; private set; }

		/// <summary>
		/// Gets types that inherit the type being searched.
		/// </summary>
		/// <value>My descendant types.</value>
		protected HashSet<ITypeDefinition> DescendantTypes { get { return descendantTypes ?? (descendantTypes = TypeDefinitionService.Current.FindDescendants(OwnerType, operatingContext).ToHashSet()); } }

		#endregion

		#region Methods

		/// <summary>
		/// Initializes a new instance of the <see cref="MemberUsageSearchCriterion"/> class.
		/// </summary>
		/// <param name="ownerType">Type of the owner.</param>
		/// <param name="memberName">Name of the member.</param>
		/// <param name="operatingContext">
		/// Operating context
		/// </param>
		public MemberUsageSearchCriterion(ITypeDefinition ownerType, string memberName, IOperatingContext operatingContext)
		{
			#region Argument Validation

			Guard.NullArgument(ownerType, "ownerType");
			Guard.EmptyArgument(memberName, "memberName");
			Guard.NullArgument(operatingContext, "operatingContext");

			#endregion

			OwnerType = ownerType;
			MemberName = memberName;
			this.operatingContext = operatingContext;

			// MemberId is resolved once here, by name, from the owner type's own properties; it
			// stays unset if the type has no properties provider or no property of that name, and
			// then the identifier overload of IsMatch can only match a null identifier.
			if (OwnerType.InnerTypeDefinition.ModelDefinition is IPropertiesProviderModelDefinition propertiesProviderModelDefinition)
			{
				// The first property with an exactly equal name is taken; the comparison is case
				// sensitive.
				var property = propertiesProviderModelDefinition.Properties.FirstOrDefault(o => o.Name == MemberName);

				if (property != null)
					MemberId = property.Id;
			}
		}

		/// <summary>
		/// Determines whether the specified type and member name is a match the criterion.
		/// </summary>
		/// <param name="ownerType">Owner type.</param>
		/// <param name="memberName">Member Name.</param>
		/// <param name="usageLocation">Usage location</param>
		/// <returns>
		/// 	<c>true</c> if the specified type and member name is a match; otherwise, <c>false</c>.
		/// </returns>
		public bool IsMatch(ITypeDefinition ownerType, string memberName, UsageLocationType usageLocation, out UsageType usageType)
		{
			try
			{
				usageType = UsageType.None;

				// DescendantTypes is computed lazily on first use and then cached, so descendants
				// added after the first match are not seen by this criterion.
				var isDescendant = DescendantTypes.Contains(ownerType);

				// A match by name reports Reference even for a descendant type; only the
				// identifier overload distinguishes ReferenceDescendant.
				if ((Equals(ownerType, OwnerType) || isDescendant) && memberName == MemberName)
				{
					usageType = UsageType.Reference;
					return true;
				}

				return false;
			}
			catch (Exception exception)
			{
				// Logged with this criterion's text so the owner type and member name appear in
				// the log; the exception is then rethrown unchanged.
				ExceptionLogger.LogException(exception, "determining if criterion [{0}] is matched", this);
				throw;
			}
		}

		/// <summary>
		/// Determines whether the property with the specified identifier is a match the criterion.
		/// </summary>
		/// <param name="ownerType">
		/// Owner type.
		/// </param>
		/// <param name="identifier">
		/// Identifier.
		/// </param>
		/// <returns>
		/// <c>true</c> if the specified type and member name is a match; otherwise, <c>false</c>.
		/// </returns>
		public bool IsMatch(ITypeDefinition ownerType, Identifier identifier, out UsageType usageType)
		{
			try
			{
				usageType = UsageType.None;

				var isDescendant = DescendantTypes.Contains(ownerType);

				if ((Equals(ownerType, OwnerType) || isDescendant) && Equals(identifier, MemberId))
				{
					// Descendant wins over Reference when the owner type is in the descendant set,
					// so callers can tell inherited usages apart.
					usageType = (isDescendant ? UsageType.ReferenceDescendant : UsageType.Reference);

					return true;
				}

				return false;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if criterion [{0}] is matched", this);
				throw;
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return string.Format("OwnerType: {0}, MemberName: {1}", OwnerType, MemberName);
		}

		#endregion
	}
}
