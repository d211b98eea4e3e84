using System;
using System.Linq;

using Renravel.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.VariableDefinition
{
	/// <summary>
	/// A searcher of variable and member variable definition collections.
	/// </summary>
	public class VariableDefinitionCollectionSearcher : IVariableDefinitionCollectionSearcher
	{
		/// <summary>
		/// Creates a new instance of the VariableDefinitionCollectionSearcher class.
		/// </summary>
		internal VariableDefinitionCollectionSearcher( VariableDefinitionCollection rootCollection )
		{
			// The searcher holds the collection it was created for, so lookups always reflect that
			// collection's current contents.
			this.rootCollection = rootCollection;
		}

		#region IVariableDefinitionCollectionSearcher Members

		/// <summary>
		/// Finds a variable or member variable definition matching the specified member text.
		/// </summary>
		/// <param name="memberText">The member text which will be used as the criteria for finding a matching variable or member variable definition.</param>
		public IBasicVariableDefinition FindMember( string memberText )
		{
			try
			{
				// Null or empty text gives null instead of throwing.
				if ( string.IsNullOrEmpty( memberText ) )
				{
					return null;
				}

				IBasicVariableDefinition variableDefinition;

				// Search on member name
				if ( memberText.Contains( VariableConstants.Qualifier ) ||
					 memberText.Contains( VariableConstants.EnumQualifier ) )
				{
					// Splitting on either qualifier means "a.b.c" yields three parts, "a", "b" and
					// "c". The first part is resolved in the collection and each later part among
					// the members of the previous part's data type.
					var variableComponents = memberText.Split( VariableConstants.Qualifier, VariableConstants.EnumQualifier );

					var parentDefinitionName = variableComponents[ 0 ];

					variableDefinition = rootCollection[ parentDefinitionName ];

					// Resolve sub members if necessary
					for ( var i = 1; i < variableComponents.Length; i++ )
					{
						var name = variableComponents[ i ];

						// Once a part is not found, or its type has no members, the result stays
						// as it was for the remaining parts. A missing part leaves it null.
						if ( variableDefinition != null && variableDefinition.DataType.HasMembers )
						{
							// Member names are compared ordinally, so the match is case-sensitive
							// and culture-independent.
							variableDefinition = ( (ITypeMemberContainer)variableDefinition.DataType ).Members.FirstOrDefault( definition => string.Compare( definition.MemberName, name, StringComparison.Ordinal ) == 0 );
						}
					}
				}
				else
				{
					variableDefinition = rootCollection[ memberText ];
				}

				// Explicitly test for member variables
				if ( variableDefinition != null && variableDefinition.MemberType == MemberType.Variable )
				{
					var fullName = memberText;
					// Only the plain qualifier is used here, so enum-qualified text gives a single
					// part and never takes the wrapping branch below.
					var components = memberText.Split( VariableConstants.Qualifier );

					if ( components.Length > 1 )
					{
						var unqualifiedVariableDefinition = rootCollection[ components[ 0 ] ];

						if ( unqualifiedVariableDefinition != null && unqualifiedVariableDefinition.MemberType == MemberType.Variable )
						{
							// Wraps the resolved member together with its root variable and the
							// full text, so callers get the whole path rather than only the last
							// member.
							return new VariableMemberDefinition( fullName, unqualifiedVariableDefinition, (IVariableDefinition)variableDefinition, null ) { VariableType = VariableType.Member };
						}
					}
				}

				return variableDefinition;
			}
			catch ( Exception exception )
			{
				ExceptionLogger.LogException( exception, "finding variable matching name [{0}]", memberText );
				throw;
			}
		}

		#endregion
		#region Member Variables

		private readonly VariableDefinitionCollection rootCollection;

		#endregion
	}
}
