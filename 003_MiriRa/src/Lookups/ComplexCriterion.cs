using System.Collections.Generic;
using System.Linq;

using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    /// <summary>
    /// Represents a child criterion with children of its own.
    /// </summary>
    public class ComplexCriterion : LookupCriterion
    {
        /// <summary>
        /// Gets or sets the data group.
        /// </summary>
        /// <value>The data group.</value>
        public virtual string DataGroup => LookupType?.NormalizedName();

        /// <summary>
        /// Gets or sets the type of the component.
        /// </summary>
        /// <value>The type of the component.</value>
        public virtual ITypeDefinition LookupType => CriteriaMember.DataType.InnerTypeDefinition.FindReplacementType(OperatingContext);

        /// <summary>
        /// Gets or sets the inner criteria collection.
        /// </summary>
        /// <value>The inner criteria collection.</value>
        public List<ILookupCriterion> InnerCriteriaCollection { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is child.
        /// </summary>
        /// <value><c>true</c> if this instance is child; otherwise, <c>false</c>.</value>
        public bool IsChild
        {
            get
            {
                // Any missing link gives false: no lookup type, a model that is not an entity, or
                // an entity type without the Child flag.
                var result = false;

                if (LookupType != null)
                {
                    // LookupType is recomputed on every read, so this getter resolves the
                    // replacement type twice.
                    if (LookupType.ModelDefinition is IEntityDefinition childEntity)
                    {
                        var childEntityType = EntityDefinitionService.Current.DetermineEntityType(childEntity, OperatingContext);

                        // Check criteria property is a child property.
                        if (childEntityType.HasFlag(EntityType.Child))
                        {
                            result = true;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the parent entity.
        /// </summary>
        /// <value>The parent entity.</value>
        public IEntityDefinition ParentEntity
        {
            get
            {
                // If child, do additional checks.
                if (IsChild)
                {
                    var matchingChildProperty = MatchingChildProperty;

                    if (matchingChildProperty != null)
                    {
                        // The owner is found at the root property, not the matching property
                        // itself. If the root's owner is not an entity definition, the cast gives
                        // null and this call is made on null.
                        return (matchingChildProperty.FindRootProperty().Owner as IEntityDefinition).FindReplacementEntity(OperatingContext);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is child list.
        /// </summary>
        /// <value><c>true</c> if this instance is child list; otherwise, <c>false</c>.</value>
        public bool IsChildListProperty
        {
            get
            {
                // If child, do additional checks.
                if (IsChild)
                {
                    // This is false when no matching child property is found, as well as when the
                    // lookup is not a child.
                    return MatchingChildProperty?.IsList ?? false;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets the matching children.
        /// </summary>
        /// <value>The matching children.</value>
        public ChildEntityDefinitionProperty MatchingChildProperty
        {
            get
            {
                // IsChild has already confirmed that LookupType is not null and is an entity, so
                // this second test only rebinds childEntity.
                if (IsChild)
                {
                    if (LookupType.ModelDefinition is IEntityDefinition childEntity)
                    {
                        return EntityDefinitionService.Current.FindNearestMatchingChildProperty(childEntity, OperatingContext);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is child member.
        /// </summary>
        /// <value><c>true</c> if this instance is child member; otherwise, <c>false</c>.</value>
        public bool IsChildMember
        {
            get
            {
                // If child, do additional checks.
                if (IsChild)
                {
                    var parentEntity = ParentEntity;

                    if (parentEntity != null)
                    {
                        // Confirm that the member is an inherited member of the child entity definition.
                        var relatedEntities = EntityDefinitionService.Current.FindEntityGraph(parentEntity, OperatingContext);

                        // The member must be read from an expression whose inner type is one of
                        // the related entities. A member with no parent expression is never a
                        // child member.
                        if (CriteriaMember is IMemberAccessComponent factMemberAccess
                            && factMemberAccess.ParentExpression != null
                            && factMemberAccess.ParentExpression.DataType.InnerTypeDefinition.ModelDefinition is IEntityDefinition innerEntity
                            && relatedEntities.Contains(innerEntity))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexCriterion"/> class.
        /// </summary>
        /// <param name="criteriaMember">The criteria member.</param>
        /// <param name="criteriaExpression">The criteria expression.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="outerCriterion">The outer criterion.</param>
        public ComplexCriterion(IExpression criteriaMember, BooleanExpression criteriaExpression, IOperatingContext operatingContext, LookupCriterion outerCriterion)
            : base(criteriaMember, criteriaExpression, operatingContext, outerCriterion)
        {
            // This starts empty rather than null, so visitors can walk it safely before any inner
            // criteria are added.
            InnerCriteriaCollection = new List<ILookupCriterion>();
        }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(ILookupCriterionVisitor visitor)
        {
            try
            {
                // The visitor decides whether to descend into InnerCriteriaCollection. This method
                // does not walk the children itself.
                visitor.Visit(this);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "processing complex criterion [{0}]", this);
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
            // DataGroup is null when there is no lookup type, and string.Format then writes it as
            // empty.
            return string.Format("DataGroup: {0}, {1}", DataGroup, base.ToString());
        }
    }
}
