using System;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Common;

namespace MiriRa.TypeDefinition
{
    /// <summary>
    /// Defines a built in type.
    /// </summary>
    public abstract class BuiltInTypeDefinition : SimpleTypeDefinition
    {
        protected BuiltInTypeDefinition(string typeName, Identifier identifier)
            : base(typeName, typeName, identifier, NamespaceInfo.Global)
        {
        }

        /// <summary>
        /// The model definition.
        /// </summary>
        private IModelDefinition modelDefinition;

        /// <summary>
        /// Gets the classification.
        /// </summary>
        /// <value>The classification.</value>
        public override TypeDefinitionClassification Classification
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return TypeDefinitionClassification.BuiltIn; }
        }

        /// <summary>
        /// Gets or sets the model definition the component is in.
        /// </summary>
        /// <value>The model definition.</value>
        public override IModelDefinition ModelDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return modelDefinition; }
            
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The model can be reassigned freely, with no immutability check, because built-in
                // types carry no members that depend on it.
                if (Equals(modelDefinition, value))
                {
                    return;
                }

                modelDefinition = value;
                OnPropertyChanged(nameof(ModelDefinition));
            }
        }

        /// <summary>
        ///     Returns a new object that is a copy of this instance. The current instance will not be populated.
        /// </summary>
        /// <returns>
        ///     A new object that is a copy of this instance.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override object Clone()
        {
            try
            {
                // A shallow copy is enough here: the only field is the model reference, which the
                // clone shares with this instance. Subclasses with state of their own inherit this
                // shallow behaviour.
                return MemberwiseClone();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating clone of [{0}]", this);
                throw;
            }
        }
    }
}
