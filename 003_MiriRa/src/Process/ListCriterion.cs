using System;
using System.Linq;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    /// <summary>
    /// A ListCriterion provides a nested set of criteria which will compare against the root entity property of
    /// a list of a supplied type or types (e.g. Country.State.District would be represented in a where clause as EXISTS(SELECT 1 FROM p.State c WHERE country_id=p.country_id AND state_id=c.state_id))
    /// where a complex lookup expression of the form Parent.Child... has been specified.
    /// </summary>
    public class ListCriterion : ComplexCriterion
    {
        #region Fields

        /// <summary>
        /// The Root lookup entity
        /// </summary>
        private IEntityDefinition _rootEntity;

        /// <summary>
        /// The Root lookup property
        /// </summary>
        private EntityDefinitionProperty _rootLookupProperty;

        #endregion

        /// <summary>
        /// The name of the group of parameters which will contain values to use for comparison with this criterion
        /// value - the RootMember is a grandchild to the group if present in the sql
        /// </summary>
        public override string DataGroup
        {
            get
            {
                // With a root entity, the group name is the root group followed by the member
                // text, e.g. "country" + "State" gives "country.State".
                var rootDataGroup = RootDataGroup;
                return !rootDataGroup.IsNullOrEmpty()
                    ? String.Format("{0}.{1}", rootDataGroup, CriteriaMember)
                    : base.DataGroup;
            }
        }

        /// <summary>
        /// The data group for the Root lookup entity
        /// </summary>
        public string RootDataGroup
        {
            get
            {
                if (RootEntity == null)
                {
                    return null;
                }

                return RootEntity.NormalizedName();
            }
        }

        /// <summary>
        /// The Root entity to which this ListCriterion should lookup its data
        /// </summary>
        public IEntityDefinition RootEntity
        {
            get
            {
                // The root entity is cached only once it is found. While it is null, the lookup
                // runs again on every access.
                if (_rootEntity == null)
                {
                    if (RootLookupProperty != null && RootLookupProperty.Owner is IEntityDefinition rootEntity)
                    {
                        // Stores the replacement entity, not the owner as declared, so DataGroup
                        // follows the replaced type.
                        _rootEntity = rootEntity.FindReplacementEntity(OperatingContext);
                    }
                }

                return _rootEntity;
            }
        }

        /// <summary>
        /// The Root entity to which this ListCriterion should lookup its data
        /// </summary>
        public IEntityDefinition RootLookupEntity
        {
            get
            {
                if (RootLookupProperty != null)
                {
                    // Not cached; the type is resolved through the type service on every access.
                    var rootLookupType = TypeDefinitionService.Current.FindById(RootLookupProperty.PropertyTypeId);
                    if (rootLookupType != null)
                    {
                        // Returns null when the list item's replacement type is not an entity.
                        return rootLookupType.InnerTypeDefinition.FindReplacementType(OperatingContext).ModelDefinition as
                            IEntityDefinition;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// The property of the root lookup entity to which this criterion refers 
        /// </summary>
        protected EntityDefinitionProperty RootLookupProperty
        {
            get
            {
                if (_rootLookupProperty == null)
                {
                    var memberCriterion = CriteriaMember as IMemberAccessComponent;
                    // Without a parent expression, the root property is not resolved and stays
                    // null.
                    if (memberCriterion != null && memberCriterion.ParentExpression != null)
                    {
                        // if the reference to the property comes through a complex expression then retrieve the lookup property
                        // (self join allows the same type to be used sequentially along the lookup chain so lookupentity!=ConversionMember)
                        var parentLookupEntity =
                            memberCriterion.ParentExpression.DataType.InnerTypeDefinition.ModelDefinition as
                                IEntityDefinition;
                        if (parentLookupEntity != null)
                        {
                            // Matches by MemberName on the parent entity, which can differ from
                            // the lookup entity when a type is joined to itself.
                            var lookupMember = parentLookupEntity.Properties.FirstOrDefault(
                                o => o.Name == MemberName);
                            if (lookupMember != null)
                            {
                                // Holds the root property found through FindRootProperty, not the
                                // matched member itself.
                                _rootLookupProperty = lookupMember.FindRootProperty();
                            }
                        }
                    }
                }

                return _rootLookupProperty;
            }
        }

        /// <summary>
        /// Instantiate this ListCriterion
        /// </summary>
        /// <param name="criteriaMember"></param>
        /// <param name="operatingContext"></param>
        /// <param name="criteriaExpression"></param>
        /// <param name="outerCriterion"></param>
        public ListCriterion(IExpression criteriaMember,
            BooleanExpression criteriaExpression, IOperatingContext operatingContext, LookupCriterion outerCriterion)
            : base(criteriaMember, criteriaExpression, operatingContext, outerCriterion)
        {
        }

        /// <summary>
        /// Accept a visitor
        /// </summary>
        /// <param name="visitor"></param>
        public override void Accept(ILookupCriterionVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception x)
            {
                ExceptionLogger.LogException(x, "processing criterion [{0}]", this);
                throw;
            }
        }
    }
}
