/*
 * Describes an externally referenced entity: a name with an optional namespace, lists of its
 * methods and properties, and an optional base entity. The public constructors chain to the
 * private one, which creates the two empty lists. The derived-entity constructor goes one step
 * further and records the base entity and marks itself derived.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Renravel.Common.Utility.ExternalBehavior.ExternalReference
{
    /// <summary>
    /// Marked serializable, and no field opts out, so the method list, the property list and the
    /// base-entity reference are all serialized with the entity.
    /// </summary>
    [Serializable()]
    public class ExternalEntity
    {
        /// <summary>
        /// Chains to the private constructor first, so ExternalMethods and ExternalProperties
        /// already exist as empty lists before the names are assigned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExternalEntity(string entityNamespace, string entityName)
             : this()
        {
            Namespace = entityNamespace;
            EntityName = entityName;
        }

        /// <summary>
        /// The names are set by the two-argument constructor it chains to. IsDerived becomes true
        /// whatever baseEntity is, including null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExternalEntity(string entityNamespace, string entityName, ExternalEntity baseEntity)
            : this(entityNamespace, entityName)
        {
            this.BaseEntity = baseEntity;
            this.IsDerived = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ExternalEntity()
        {
            // These are the only places the lists are created; every public constructor reaches
            // them through this().
            this.ExternalMethods = new List<ExternalMethod>();
            this.ExternalProperties = new List<ExternalProperty>();
        }

        private string @namespace;
        public string Namespace { [MethodImpl(MethodImplOptions.NoInlining)] get { return @namespace; } [MethodImpl(MethodImplOptions.NoInlining)] set { @namespace = value; } }

        private string entityName;
        public string EntityName { [MethodImpl(MethodImplOptions.NoInlining)] get { return entityName; } [MethodImpl(MethodImplOptions.NoInlining)] set { entityName = value; } }

        public string QualifiedEntityName 
        { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get 
            {
                // Example: Namespace "Billing" and EntityName "Invoice" give "Billing.Invoice". If
                // either fails IsNotEmpty, only EntityName is returned, with no separator.
                if (Namespace.IsNotEmpty() && EntityName.IsNotEmpty())
                {
                    return string.Format("{0}.{1}", Namespace, EntityName);
                }

                return EntityName;
            } 
        }


        private List<ExternalMethod> externalMethods;
        public List<ExternalMethod> ExternalMethods { [MethodImpl(MethodImplOptions.NoInlining)] get { return externalMethods; } [MethodImpl(MethodImplOptions.NoInlining)] set { externalMethods = value; } }

        private List<ExternalProperty> externalProperties;
        public List<ExternalProperty> ExternalProperties { [MethodImpl(MethodImplOptions.NoInlining)] get { return externalProperties; } [MethodImpl(MethodImplOptions.NoInlining)] set { externalProperties = value; } }

        private ExternalEntity baseEntity;
        public ExternalEntity BaseEntity { [MethodImpl(MethodImplOptions.NoInlining)] get { return baseEntity; } [MethodImpl(MethodImplOptions.NoInlining)] set { baseEntity = value; } }

        private bool isDerived;
        public bool IsDerived { [MethodImpl(MethodImplOptions.NoInlining)] get { return isDerived; } [MethodImpl(MethodImplOptions.NoInlining)] set { isDerived = value; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Shows only EntityName, so two entities that differ only by namespace print the same.
            return string.Format("EntityName: {0}", EntityName);
        }
    }
}
