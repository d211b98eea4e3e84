/*
 * Defines a built-in type, named "Test" by default, in the global namespace. Its three Boolean
 * members are named after the AreAllFalse, AreAllTrue and IsInconclusive values of
 * Process.TestResultType.
 */
using System;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.VariableDefinition;

namespace MiriRa.TypeDefinition
{
    public partial class TestTypeDefinition : ComplexTypeDefinition
    {
        /// <summary>
        /// Every instance receives this one identifier whatever name is passed, so differently
        /// named instances share the same Id.
        /// </summary>
        private static readonly Identifier Id = new GuidIdentifier(new Guid("335490BA-4557-4E8C-B1CB-486CE53D7824"));

        public override TypeDefinitionClassification Classification { get { return TypeDefinitionClassification.BuiltIn; } }

        public TestTypeDefinition()
            : this("Test")
        {
        }

        public TestTypeDefinition(string name)
            : this(name, name)
        {
        }

        public TestTypeDefinition(string name, string friendlyName)
            : base(name, friendlyName, NamespaceInfo.Global, Id)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Convert.ToString on an enum value yields the member's name, so each type member is
            // named exactly after its TestResultType value.
            AddMember(new TypeMemberDefinition(Convert.ToString(Process.TestResultType.AreAllFalse), this, new BooleanTypeDefinition()));
            AddMember(new TypeMemberDefinition(Convert.ToString(Process.TestResultType.AreAllTrue), this, new BooleanTypeDefinition()));
            AddMember(new TypeMemberDefinition(Convert.ToString(Process.TestResultType.IsInconclusive), this, new BooleanTypeDefinition()));
        }
    }
}
