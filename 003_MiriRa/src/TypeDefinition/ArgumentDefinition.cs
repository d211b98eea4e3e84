using System;
using Renravel.Common.Attribute;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Common;

namespace MiriRa.TypeDefinition
{
    /// <summary> Defines a method argument. </summary>
    public class ArgumentDefinition : IArgumentDefinition
    {
        private ITypeDefinition m_dataType;
        private bool m_isClone;
        private string m_name;
        private bool m_isImmutable;

        /// <summary> Returns whether this argument definition is a clone of the original. </summary>
        public bool IsClone
        {
            get => m_isClone;
            set
            {
                Guard.State(IsImmutable, "Cannot modify an immutable argument.");
                m_isClone = value;
            }
        }
        
        /// <summary> Returns a flag indicating whether or not the component is immutable. </summary>
        public bool IsImmutable
        {
            get => m_isImmutable;
            set => m_isImmutable = value;
        }

        /// <summary> Argument name. </summary>
        [NotNull]
        public string Name
        {
            get => m_name;
            set
            {
                Guard.State(IsImmutable, "Cannot modify an immutable argument.");
                m_name = value;
            }
        }

        /// <summary> Data type. </summary>
        [NotNull]
        public ITypeDefinition DataType
        {
            get => m_dataType;
            set
            {
                Guard.State(IsImmutable, "Cannot modify an immutable argument.");
                m_dataType = value;
            }
        }
        
        /// <summary>  Default constructor. </summary>
        /// <param name="name">Argument name.</param>
        /// <param name="dataType">Argument data type.</param>
        public ArgumentDefinition(string name, ITypeDefinition dataType)
        {
            // The constructor goes through the guarded setters, so the same Guard.State checks
            // apply on construction.
            Name = name;
            DataType = dataType;
        }

        /// <summary> Creates a copy of this argument definition. </summary>
        public object Clone()
        {
            try
            {
                // The copy shares the DataType reference with the original. In the initializer,
                // IsClone is assigned before IsImmutable, while IsImmutable still has its default
                // value.
                return new ArgumentDefinition(Name, DataType) { IsClone = true, IsImmutable = false };
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating clone of [{0}]", this);
                throw;
            }
        }

        /// <summary> Returns a string representation of this instance. </summary>
        public override string ToString() => $"Name: {Name}, DataType: {DataType}";
    }
}
