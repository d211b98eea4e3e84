/*
 * Builds the C# source text of one data-contract class for an entity declaration node and writes
 * it to a .cs file under the output path. OutputServiceModelClassFile picks the file path and
 * calls GenerateSource. GenerateSource drives a fixed series of Write helpers onto one
 * StringWriter, in this order: framework and project usings, the namespace line, alias usings for
 * domain-model types, the class header, the constructors, the data members, Initialize, and two
 * Convert methods. Indentation is held in SourceCodeContext objects. Every helper that nests code
 * pairs each IncreaseTab with a DecreaseTab before it returns. The data members, Initialize and
 * the Convert overload walk the same member groups in the same order.
 */
using System.IO;

using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using System.Linq;
using System.Collections.Generic;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
    /// <summary>
    /// Has only static members and keeps no state between calls. Each call to
    /// OutputServiceModelClassFile builds its own StringWriter and context copy, so one call cannot
    /// leak output into another.
    /// </summary>
    public class ServiceModelWriter
    {
        /// <summary>
        /// Generates the whole class in memory before FileWriter.Write runs. If any node access or
        /// LINQ call throws during generation, no file is written for that entity.
        /// </summary>
        public static void OutputServiceModelClassFile( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            // The verbatim interpolated string keeps the backslashes literal. For an entity named
            // Invoice in library folder Billing, this gives
            // OutputPath\Library\Billing\Service\Model\Invoice.cs.
            var fileName = $@"{sourceCodeContext.OutputPath}\Library\{entityDeclarationNode.LibraryFolderName}\Service\Model\{entityDeclarationNode.EntityQualifiedNameNode.Name}.cs";
            var outputString = GenerateSource( sourceCodeContext, entityDeclarationNode );

            FileWriter.Write( fileName, outputString );
        }

        /// <summary>
        /// The order of the calls below is the order of the sections in the generated file.
        /// Reordering them would produce text that no longer nests correctly, such as members
        /// outside the class braces.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            var cSharpOutput = new StringWriter();

            // All indentation changes below go through serviceModelContext, the object returned by
            // CreateCopy. The caller's sourceCodeContext is never passed to IncreaseTab or
            // DecreaseTab here.
            var serviceModelContext = sourceCodeContext.CreateCopy();

            // The using directives are written at the context's starting indentation, before the
            // namespace opens. WriteNamespace itself writes no padding.
            WriteUsingSection( cSharpOutput, serviceModelContext, entityDeclarationNode );
            WriteNamespace( cSharpOutput, entityDeclarationNode.EntityQualifiedNameNode.ServiceModelSpecificNamespace );

            // Raised once so that the alias usings and the class header sit one level inside the
            // namespace braces.
            serviceModelContext.IncreaseTab();
            WriteInternalUsingSection( cSharpOutput, serviceModelContext, entityDeclarationNode );
            WriteClassDeclaration( cSharpOutput, serviceModelContext, entityDeclarationNode );
            // Raised a second time so that constructors, properties and methods sit one level
            // inside the class braces.
            serviceModelContext.IncreaseTab();
            serviceModelContext.CurrentEntityName = entityDeclarationNode.EntityQualifiedNameNode.Name;

            // The generated constructor calls Initialize, which is emitted later in the file. C#
            // does not care about member order within a class, so this sequence is only a layout
            // choice.
            WriteClassConstructor( cSharpOutput, serviceModelContext, entityDeclarationNode );

            // WriteDataMembers assigns the DataMember Order values 1..n. WriteClassDeclaration has
            // already numbered the ProtoInclude tags from GetNumberOfDataMembers() + 1.
            WriteDataMembers( cSharpOutput, serviceModelContext, entityDeclarationNode );
            WriteInitializerMethod( cSharpOutput, serviceModelContext, entityDeclarationNode );
            WriteConvertMethod( cSharpOutput, serviceModelContext, entityDeclarationNode );
            WriteConvertOverloadMethod( cSharpOutput, serviceModelContext, entityDeclarationNode );

            // The first DecreaseTab returns to class level for the class's closing brace. The
            // second returns to namespace level for the namespace's closing brace, mirroring the
            // two raises above.
            serviceModelContext.DecreaseTab();
            WriteClassClosingBrace( cSharpOutput, serviceModelContext );

            serviceModelContext.DecreaseTab();
            WriteNamespaceClosingBrace( cSharpOutput, serviceModelContext );

            return cSharpOutput.ToString();
        }

        /// <summary>
        /// Writes, in this order: four fixed System usings, ProtoBuf, the project's Service.Model
        /// and Factory namespaces, and one using per distinct service-model namespace found among
        /// the entity's uses statements. Blank lines separate the groups.
        /// </summary>
        private static void WriteUsingSection( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System;" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Linq;" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Runtime.Serialization;" );
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using ProtoBuf;" );
            cSharpOutput.WriteLine();

            var usingServiceModel = $"using {sourceCodeContext.Project.ProjectName}.Service.Model;";
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + usingServiceModel );

            var usingFactory = $"using {sourceCodeContext.Project.ProjectName}.Factory;";
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + usingFactory );

            // This list prevents duplicate using lines. The entity's own service-model namespace
            // is seeded into it, so a uses statement that points into that same namespace adds no
            // line.
            var addedGlobalUsingNamespaces = new List<string>{ usingFactory, entityDeclarationNode.EntityQualifiedNameNode.ServiceModelSpecificNamespace };
            // Uses statements naming YesNoQuestion are dropped. WriteDataMember maps that type
            // name to bool, so it needs no namespace import. Example: if Customer and Order both
            // resolve to namespace X.Model, only the first writes "using X.Model;".
            foreach ( var qualifiedName in entityDeclarationNode.EntityDeclarationBodyNode.UsesStatements.Where( usesStatement => usesStatement.QualifiedName.Name != "YesNoQuestion" ).Select( usesStatement => usesStatement.QualifiedName ) )
            {
                if ( !addedGlobalUsingNamespaces.Contains( qualifiedName.ServiceModelSpecificNamespace ) )
                {
                    // The padding is joined to the format string before formatting. It holds only
                    // spaces, so it adds no braces that the composite format could misread; {0}
                    // receives the namespace.
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0};", qualifiedName.ServiceModelSpecificNamespace );
                    addedGlobalUsingNamespaces.Add( qualifiedName.ServiceModelSpecificNamespace );
                }
            }

            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Writes the namespace line with no padding, since it is the outermost block. In composite
        /// formatting, the doubled {{ emits a single opening brace.
        /// </summary>
        private static void WriteNamespace( TextWriter cSharpOutput, string serviceModelNameSpace )
        {
            cSharpOutput.WriteLine( "namespace {0} {{", serviceModelNameSpace );
        }


        /// <summary>
        /// Writes alias directives inside the namespace of the form using {ProjectName}{Name} =
        /// {model qualified name}. The generated code can then name the domain-model type with a
        /// project prefix. For example, with project Shop and entity Order, ShopOrder is the domain
        /// type and Order is the service-model class. Duplicates are detected by the simple Name in
        /// addedUsingSections, so the first group to claim a name decides its alias target. C#
        /// rejects two aliases with the same name in one scope, so this check keeps the output
        /// compilable.
        /// </summary>
        private static void WriteInternalUsingSection( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            var addedUsingSections = new List<string>();

            //this node's entity type
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}{1} = {2};", sourceCodeContext.Project.ProjectName, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityQualifiedNameNode.ModelSpecificQualifiedName );
            // The entity's own name is recorded first. A later group that refers to the same type,
            // such as a self-referencing foreign key, then writes no second alias.
            addedUsingSections.Add( entityDeclarationNode.EntityQualifiedNameNode.Name );

            //this node's base type if it is "is a" decl
            if ( entityDeclarationNode.IsADerivedEntity )
            {
                // The base alias is needed because the derived-entity constructor and the Convert
                // overload emit casts and parameters of type {ProjectName}{BaseName}.
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}{1} = {2};", sourceCodeContext.Project.ProjectName, entityDeclarationNode.BaseEntityQualifiedName.Name, entityDeclarationNode.BaseEntityQualifiedName.ModelSpecificQualifiedName );
                addedUsingSections.Add( entityDeclarationNode.BaseEntityQualifiedName.Name );
            }

            //any foreign keys
            foreach ( var variableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ForeignKeyVariableDeclarationNodes.Where( variableDeclarationNode => !variableDeclarationNode.IsReferenceToTheParentEntity ) )
            {
                if ( !addedUsingSections.Contains( variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name ) )
                {
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}{1} = {2};", sourceCodeContext.Project.ProjectName, variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name, variableDeclarationNode.VariableDataTypeQualifiedNameNode.ModelSpecificQualifiedName );
                    addedUsingSections.Add( variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name );
                }
            }

            //any list types
            foreach ( var listDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes )
            {
                if ( !addedUsingSections.Contains( listDeclarationNode.ListItemDataTypeNameNode.Name ) )
                {
                    // For list declarations, the alias target is FullyQualifiedListType rather
                    // than a ModelSpecificQualifiedName.
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}{1} = {2};", sourceCodeContext.Project.ProjectName, listDeclarationNode.ListItemDataTypeNameNode.Name, listDeclarationNode.FullyQualifiedListType );
                    addedUsingSections.Add( listDeclarationNode.ListItemDataTypeNameNode.Name );
                }
            }

            //any child entities or lists
            foreach ( var childEntityDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityDeclarationNodes )
            {
                // Derived children get no alias here. For the others, the alias target comes from
                // the child's uses statement and not from the child's own qualified name node.
                if ( !addedUsingSections.Contains( childEntityDeclarationNode.EntityQualifiedNameNode.Name ) && !childEntityDeclarationNode.IsADerivedChild )
                {
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}{1} = {2};", sourceCodeContext.Project.ProjectName, childEntityDeclarationNode.EntityQualifiedNameNode.Name, childEntityDeclarationNode.UsesStatement.QualifiedName.ModelSpecificQualifiedName );
                    addedUsingSections.Add( childEntityDeclarationNode.EntityQualifiedNameNode.Name );
                }
            }

            foreach ( var childEntityListDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes )
            {
                if ( !addedUsingSections.Contains( childEntityListDeclarationNode.EntityQualifiedNameNode.Name ) )
                {
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}{1} = {2};", sourceCodeContext.Project.ProjectName, childEntityListDeclarationNode.EntityQualifiedNameNode.Name, childEntityListDeclarationNode.UsesStatement.QualifiedName.ModelSpecificQualifiedName );
                    addedUsingSections.Add( childEntityListDeclarationNode.EntityQualifiedNameNode.Name );
                }
            }

            //any change types
            foreach ( var changeTypeVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChangeTypeVariableDeclarationNodes )
            {
                // Foreign-key change types are skipped because they become plain CSharpDataType
                // properties. For a list-item change, the alias is for the new item type, since
                // the property is written as List<NewItem>.
                if ( !addedUsingSections.Contains( changeTypeVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name ) && !changeTypeVariableDeclarationNode.IsAForeignKey )
                {
                    if ( changeTypeVariableDeclarationNode.IsChangeListItemTypeDeclaration )
                    {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}{1} = {2};", sourceCodeContext.Project.ProjectName, changeTypeVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.Name, changeTypeVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.ModelSpecificQualifiedName );
                        addedUsingSections.Add( changeTypeVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.Name );
                    }
                    else
                    {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}{1} = {2};", sourceCodeContext.Project.ProjectName, changeTypeVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name, changeTypeVariableDeclarationNode.VariableDataTypeQualifiedNameNode.ModelSpecificQualifiedName );
                        addedUsingSections.Add( changeTypeVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name );
                    }
                }
            }

            // The blank line separates the alias block from the class documentation comment that
            // follows.
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Writes the class's XML doc comment, [DataContract], one ProtoInclude per derived entity,
        /// and the opening class line. Any base class is the base entity's service-model qualified
        /// name.
        /// </summary>
        private static void WriteClassDeclaration( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} Data Contract", entityDeclarationNode.EntityQualifiedNameNode.Name );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[DataContract]" );

            // ProtoInclude tags start just after the data-member count, so they follow the member
            // Order values. For example, with 5 data members and two derived entities, the tags
            // are 6 and 7. This only lines up while GetNumberOfDataMembers agrees with the count
            // WriteDataMembers actually writes. protobuf-net needs subtype tags that differ from
            // member tags.
            var order = entityDeclarationNode.EntityDeclarationBodyNode.GetNumberOfDataMembers() + 1;
            foreach ( var derivedEntityDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes )
            {
                // Each derived entity gets the next tag in declaration order. Reordering
                // DerivedEntityDeclarationNodes changes which tag each subtype is serialized with.
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[ProtoInclude( {0}, typeof({1}) )]", order, derivedEntityDeclarationNode.EntityQualifiedNameNode.ServiceModelSpecificQualifiedName );
                ++order;
            }

            if ( entityDeclarationNode.IsADerivedEntity )
            {
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public class {0} : {1} {{", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.BaseEntityQualifiedName.ServiceModelSpecificQualifiedName );
            }
            else
            {
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public class {0} {{", entityDeclarationNode.EntityQualifiedNameNode.Name );
            }

            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits a public parameterless constructor and a constructor that takes the domain-model
        /// alias type. The second one calls Initialize only when its argument is non-null, so a
        /// null argument leaves every property at its default.
        /// </summary>
        private static void WriteClassConstructor( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            var classConstructorSourceCodeContext = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "///" );
            cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "/// Default Parameterless Constructor" );
            cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "///" );
            cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );

            cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "public {0}() {{}}", entityDeclarationNode.EntityQualifiedNameNode.Name );
            cSharpOutput.WriteLine();

            cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "///" );
            cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "/// Parameterized Constructor" );
            cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "///" );
            cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );

            // The parameter type is {ProjectName}{Name}, the alias written by
            // WriteInternalUsingSection. The parameter name is the camel-cased entity name, the
            // same name Initialize and the assignment helpers write for the source object.
            cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "public {0}( {1}{0} {2} ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name, sourceCodeContext.Project.ProjectName, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

            // Tabs are raised once for the if line and again for the Initialize call, then lowered
            // twice for the two closing braces. The constructor text ends at the indentation where
            // it started.
            classConstructorSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "if ( {0} != null ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

            classConstructorSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "Initialize( {0} );", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

            classConstructorSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "}" );

            classConstructorSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "}" );

            // A derived entity also gets a constructor taking the base domain-model type.
            // Initialize in the derived class takes the derived model type, which does not accept
            // that argument. So the emitted Initialize( base ) call binds to the Initialize
            // inherited from the base service-model class, and only members declared on the base
            // are filled.
            if ( entityDeclarationNode.IsADerivedEntity )
            {
                cSharpOutput.WriteLine();
                
                cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
                cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "///" );
                cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "/// Parameterized Constructor" );
                cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "///" );
                cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );

                cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "public {0}( {2}{1} {3} ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.BaseEntityQualifiedName.Name, sourceCodeContext.Project.ProjectName, entityDeclarationNode.BaseEntityQualifiedName.Name.ToCamelCase() );

                classConstructorSourceCodeContext.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "if ( {0} != null ) {{", entityDeclarationNode.BaseEntityQualifiedName.Name.ToCamelCase() );

                classConstructorSourceCodeContext.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "Initialize( {0} );", entityDeclarationNode.BaseEntityQualifiedName.Name.ToCamelCase() );

                classConstructorSourceCodeContext.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "}" );

                classConstructorSourceCodeContext.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( classConstructorSourceCodeContext.CurrentIndentationAmount ) + "}" );
            }

            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits one auto-property per member, in these groups: cloneable plus non-cloneable
        /// variables, foreign keys, change types, child entity lists, and entity lists. The order
        /// counter runs across all groups, so Order values are 1..n with no gaps. For example, 2
        /// variables, 1 foreign key and 1 list give orders 1, 2, 3 and 4. Moving a group or a
        /// member changes these protobuf tags, and data serialized with the old numbering then
        /// reads into different properties.
        /// </summary>
        private static void WriteDataMembers( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            var cloneableVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.CloneableDataTypeVariableDeclarationNodes.ToList();
            // The non-cloneable variables are appended after the cloneable ones. Their Order
            // values therefore come after all cloneable members, and Initialize and the Convert
            // overload build this combined list the same way.
            cloneableVariableDeclarationNodes.AddRange( entityDeclarationNode.EntityDeclarationBodyNode.NonCloneableVariableDeclarationNodes );

            var order = 1;
            foreach ( var variableDeclarationNode in cloneableVariableDeclarationNodes )
            {
                // A child entity reference is typed by the referenced entity's simple name, which
                // is its service-model class. Other variables use their CSharpDataType.
                if ( variableDeclarationNode.IsAChildEntityReference )
                {
                    WriteDataMember( cSharpOutput, sourceCodeContext, variableDeclarationNode.VariableName, variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name, order );
                }
                else
                {
                    WriteDataMember( cSharpOutput, sourceCodeContext, variableDeclarationNode.VariableName, variableDeclarationNode.CSharpDataType, order );
                }
                ++order;
            }

            foreach ( var variableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ForeignKeyVariableDeclarationNodes )
            {
                if ( variableDeclarationNode.IsReferenceToTheParentEntity )
                {
                    // A reference to the parent entity becomes an id property named NameOfParentId
                    // with the variable's CSharpDataType, not a nested object.
                    WriteDataMember( cSharpOutput, sourceCodeContext, variableDeclarationNode.NameOfParentId, variableDeclarationNode.CSharpDataType, order );
                }
                else
                {
                    // Other foreign keys are typed by the referenced entity name. A YesNoQuestion
                    // name is then turned into bool by WriteDataMember.
                    WriteDataMember( cSharpOutput, sourceCodeContext, variableDeclarationNode.VariableName, variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name, order );
                }
                ++order;
            }

            foreach ( var changeTypeVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChangeTypeVariableDeclarationNodes )
            {
                // Every change type takes NewPropertyName as its property name. A non-foreign-key
                // change is a List<NewItem> when it is a list-item change, otherwise the entity
                // type. A foreign-key change keeps its CSharpDataType.
                if ( !changeTypeVariableDeclarationNode.IsAForeignKey )
                {
                    if ( changeTypeVariableDeclarationNode.IsChangeListItemTypeDeclaration )
                    {
                        var dataType = $"List<{changeTypeVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.Name}>";
                        WriteDataMember( cSharpOutput, sourceCodeContext, changeTypeVariableDeclarationNode.NewPropertyName, dataType, order );
                    }
                    else
                    {
                        WriteDataMember( cSharpOutput, sourceCodeContext, changeTypeVariableDeclarationNode.NewPropertyName, changeTypeVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name, order );
                    }
                }
                else
                {
                    WriteDataMember( cSharpOutput, sourceCodeContext, changeTypeVariableDeclarationNode.NewPropertyName, changeTypeVariableDeclarationNode.CSharpDataType, order );
                }
                ++order;
            }

            foreach ( var childEntityListDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes )
            {
                // A child entity list is written as List<ChildName>. ChildName resolves to the
                // service-model class, because the alias uses the {ProjectName} prefix.
                var dataType = $"List<{childEntityListDeclarationNode.EntityQualifiedNameNode.Name}>";
                WriteDataMember( cSharpOutput, sourceCodeContext, childEntityListDeclarationNode.ListVariableName, dataType, order );
                ++order;
            }

            foreach ( var entityListDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes )
            {
                var dataType = $"List<{entityListDeclarationNode.ListItemDataTypeNameNode.Name}>";
                WriteDataMember( cSharpOutput, sourceCodeContext, entityListDeclarationNode.ListVariableName, dataType, order );
                ++order;
            }
        }

        /// <summary>
        /// Maps four grammar type names to C# types: YesNoQuestion to bool, NullableDate to
        /// DateTime?, NullableDecimal to Decimal? and NullableInteger to int?. Any other name is
        /// written unchanged. It then writes a doc comment, a DataMember attribute carrying the
        /// given order, and a public auto-property.
        /// </summary>
        private static void WriteDataMember( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, string name, string type, int order )
        {
            switch ( type )
            {
                case "YesNoQuestion":
                    type = "bool";
                    break;
                case "NullableDate":
                    type = "DateTime?";
                    break;
                case "NullableDecimal":
                    type = "Decimal?";
                    break;
                case "NullableInteger":
                    type = "int?";
                    break;
            }

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} Auto-Property", name );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );

            // Contains is case-sensitive and matches any type text with the substring Decimal,
            // including the mapped Decimal? and a plain Decimal. The lowercase decimal does not
            // match. Those types also get the CompatibilityLevel attribute alongside DataMember.
            if ( type.Contains( "Decimal" ) )
            {
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[DataMember( Order = {0} ), CompatibilityLevel( CompatibilityLevel.Level240 )]", order );
            }
            else
            {
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[DataMember( Order = {0} )]", order );
            }

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}", type, name );

            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits public void Initialize, which copies values from a domain-model object into this
        /// service-model object. It walks the same member groups, in the same order, as
        /// WriteDataMembers, so each generated property gets one assignment. Tabs are raised once
        /// for the body and lowered before the closing brace.
        /// </summary>
        private static void WriteInitializerMethod( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            var initializerSourceCodeContext = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine( "".PadLeft( initializerSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            cSharpOutput.WriteLine( "".PadLeft( initializerSourceCodeContext.CurrentIndentationAmount ) + "///" );
            cSharpOutput.WriteLine( "".PadLeft( initializerSourceCodeContext.CurrentIndentationAmount ) + "/// Initialize {0}", entityDeclarationNode.EntityQualifiedNameNode.Name );
            cSharpOutput.WriteLine( "".PadLeft( initializerSourceCodeContext.CurrentIndentationAmount ) + "///" );
            cSharpOutput.WriteLine( "".PadLeft( initializerSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );

            cSharpOutput.WriteLine( "".PadLeft( initializerSourceCodeContext.CurrentIndentationAmount ) + "public void Initialize( {0}{1} {2} ) {{", initializerSourceCodeContext.Project.ProjectName, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

            initializerSourceCodeContext.IncreaseTab();
            // For a derived entity, base.Initialize runs first, so members declared on the base
            // class are filled before this class's own members.
            if ( entityDeclarationNode.IsADerivedEntity )
            {
                cSharpOutput.WriteLine( "".PadLeft( initializerSourceCodeContext.CurrentIndentationAmount ) + "base.Initialize( {0} );", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
            }

            // The same combined list as in WriteDataMembers, with cloneable variables first and
            // then non-cloneable ones.
            var cloneableVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.CloneableDataTypeVariableDeclarationNodes.ToList();
            cloneableVariableDeclarationNodes.AddRange( entityDeclarationNode.EntityDeclarationBodyNode.NonCloneableVariableDeclarationNodes );

            foreach ( var variableDeclarationNode in cloneableVariableDeclarationNodes )
            {
                // Currency, NullableCurrency, Sequence, ALDENORFile and SecuredText are wrapped by
                // constructing the same-named type from the source value, with null kept as null.
                // Nullable value types and ordinary values are copied as they are.
                switch ( variableDeclarationNode.CSharpDataType )
                {
                    case "Currency":
                    case "NullableCurrency":
                    case "Sequence":
                    case "ALDENORFile":
                    case "SecuredText":
                        WriteInitializerRenravelTypeAssignment( cSharpOutput, initializerSourceCodeContext, entityDeclarationNode, variableDeclarationNode.VariableName, variableDeclarationNode.CSharpDataType );
                        break;
                    case "NullableDate":
                    case "NullableDecimal":
                    case "NullableInteger":
                        WriteInitializerAssignment( cSharpOutput, initializerSourceCodeContext, entityDeclarationNode, variableDeclarationNode.VariableName );
                        break;
                    default:
                        // In the default case, child entity references are turned into
                        // service-model objects through ServiceModelFactory with a null check.
                        // Every other variable is copied directly.
                        if ( variableDeclarationNode.IsAChildEntityReference )
                        {
                            WriteInitializerEntityAssignment( cSharpOutput, initializerSourceCodeContext, entityDeclarationNode, variableDeclarationNode.VariableName, variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name );
                        }
                        else
                        {
                            WriteInitializerAssignment( cSharpOutput, initializerSourceCodeContext, entityDeclarationNode, variableDeclarationNode.VariableName );
                        }
                        break;
                }
            }

            foreach ( var variableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ForeignKeyVariableDeclarationNodes )
            {
                if ( variableDeclarationNode.IsReferenceToTheParentEntity )
                {
                    // The parent reference is copied as its id value under NameOfParentId,
                    // matching the property WriteDataMembers wrote.
                    WriteInitializerAssignment( cSharpOutput, initializerSourceCodeContext, entityDeclarationNode, variableDeclarationNode.NameOfParentId );
                }
                else if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "YesNoQuestion" )
                {
                    WriteInitializerAssignment( cSharpOutput, initializerSourceCodeContext, entityDeclarationNode, variableDeclarationNode.VariableName );
                }
                else
                {
                    WriteInitializerEntityAssignment( cSharpOutput, initializerSourceCodeContext, entityDeclarationNode, variableDeclarationNode.VariableName, variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name );
                }
            }

            foreach ( var changeTypeVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChangeTypeVariableDeclarationNodes )
            {
                // Non-foreign-key change types are converted as a list of new items or as a single
                // entity. Foreign-key change types are copied directly under NewPropertyName.
                if ( !changeTypeVariableDeclarationNode.IsAForeignKey )
                {
                    if ( changeTypeVariableDeclarationNode.IsChangeListItemTypeDeclaration )
                    {
                        WriteInitializerListAssignment( cSharpOutput, initializerSourceCodeContext, entityDeclarationNode, changeTypeVariableDeclarationNode.NewPropertyName, changeTypeVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.Name );
                    }
                    else
                    {
                        WriteInitializerEntityAssignment( cSharpOutput, initializerSourceCodeContext, entityDeclarationNode, changeTypeVariableDeclarationNode.NewPropertyName, changeTypeVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name );
                    }
                }
                else
                {
                    WriteInitializerAssignment( cSharpOutput, initializerSourceCodeContext, entityDeclarationNode, changeTypeVariableDeclarationNode.NewPropertyName );
                }
            }

            foreach ( var childEntityListDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes )
            {
                WriteInitializerListAssignment( cSharpOutput, initializerSourceCodeContext, entityDeclarationNode, childEntityListDeclarationNode.ListVariableName, childEntityListDeclarationNode.EntityQualifiedNameNode.Name );
            }

            foreach ( var entityListDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes )
            {
                WriteInitializerListAssignment( cSharpOutput, initializerSourceCodeContext, entityDeclarationNode, entityListDeclarationNode.ListVariableName, entityListDeclarationNode.ListItemDataTypeNameNode.Name );
            }

            initializerSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( initializerSourceCodeContext.CurrentIndentationAmount ) + "}" );

            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Writes a plain copy of the form "Total = &lt;camel-cased entity name&gt;.Total;". A
        /// reference value is assigned as is, with no conversion.
        /// </summary>
        private static void WriteInitializerAssignment( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode, string variableName )
        {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = {1}.{0};", variableName, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
        }

        /// <summary>
        /// Writes a null-guarded projection of the list. When the source list is null, no
        /// assignment is emitted and the property keeps its default. Otherwise each element goes
        /// through ServiceModelFactory.CreateServiceModel, is cast to the item type, and is
        /// collected into a new List.
        /// </summary>
        private static void WriteInitializerListAssignment( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode, string variableName, string variableType )
        {
            // Takes its own context copy so that the one-level raise for the if body is undone
            // before returning, leaving the caller's indentation as it was.
            var initializerSourceCodeContext = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine( "".PadLeft( initializerSourceCodeContext.CurrentIndentationAmount ) + "if ( {0}.{1} != null ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), variableName );
            initializerSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( initializerSourceCodeContext.CurrentIndentationAmount ) + "{0} = {1}.{0}.Select( entity => ( {2} ) ServiceModelFactory.CreateServiceModel( entity ) ).ToList();", variableName, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), variableType );
            initializerSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( initializerSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// For types such as Currency, writes "X = src.X == null ? null : new Currency( src.X );".
        /// Null stays null, and any other value is wrapped by that type's constructor.
        /// </summary>
        private static void WriteInitializerRenravelTypeAssignment( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode, string variableName, string variableType )
        {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = {1}.{0} == null ? null : new {2}( {1}.{0} );", variableName, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), variableType );
        }

        /// <summary>
        /// Writes a null-preserving conversion of a single referenced entity through
        /// ServiceModelFactory.CreateServiceModel, cast to the service-model type name given.
        /// </summary>
        private static void WriteInitializerEntityAssignment( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode, string variableName, string variableType )
        {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = {1}.{0} == null ? null : ( {2} ) ServiceModelFactory.CreateServiceModel( {1}.{0} );", variableName, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), variableType );
        }

        /// <summary>
        /// Emits public static Convert, which turns a service-model object into a domain-model
        /// object, with a null input giving null. With a DataValuesDeclarationNode, the result is
        /// Load(id) when the id is non-zero and null when the id is 0, and no fields are copied
        /// here. Without one, an id of 42 returns Load(42) unchanged, while an id of 0 gets a new
        /// domain object filled by the protected Convert overload. So incoming field values are
        /// only applied to new objects.
        /// </summary>
        private static void WriteConvertMethod( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            var convertSourceCodeContext = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "///" );
            cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "/// Convert from Service Entity {0}", entityDeclarationNode.EntityQualifiedNameNode.Name );
            cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "///" );
            cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );

            // The parameter type is the bare entity name, which resolves to the generated
            // service-model class. The return type is the {ProjectName}{Name} domain alias.
            cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "public static {0}{1} Convert( {1} {2} ) {{", convertSourceCodeContext.Project.ProjectName, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

            convertSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "if ( {0} == null ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

            convertSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "return null;" );

            convertSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();

            if ( entityDeclarationNode.EntityDeclarationBodyNode.DataValuesDeclarationNode != null )
            {
                // The local is declared as the alias type and initialized to null. The Load
                // result, when there is one, is the only value this branch can return.
                cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "{0}{1} rehydrated{1} = null;", convertSourceCodeContext.Project.ProjectName, entityDeclarationNode.EntityQualifiedNameNode.Name );
                cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "if ( {0}.{1} != 0 ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty );

                convertSourceCodeContext.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0} = {1}{0}.Load( {2}.{3} );", entityDeclarationNode.EntityQualifiedNameNode.Name, convertSourceCodeContext.Project.ProjectName, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty );

                convertSourceCodeContext.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "}" );
            }
            else
            {
                // The new instance is created before the id test. It is replaced by Load when the
                // id is non-zero, and kept and filled only in the else branch.
                cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "var rehydrated{0} = new {1}{0}();", entityDeclarationNode.EntityQualifiedNameNode.Name, convertSourceCodeContext.Project.ProjectName );
                cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "if ( {0}.{1} != 0 ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty );

                convertSourceCodeContext.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0} = {1}{0}.Load( {2}.{3} );", entityDeclarationNode.EntityQualifiedNameNode.Name, convertSourceCodeContext.Project.ProjectName, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty );

                convertSourceCodeContext.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "}" );
                cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "else {" );

                convertSourceCodeContext.IncreaseTab();
                // This calls the two-argument overload written by WriteConvertOverloadMethod,
                // passing the fresh domain object and the incoming service model.
                cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0} = Convert( rehydrated{0}, {1} );", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

                convertSourceCodeContext.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "}" );
            }

            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "return rehydrated{0};", entityDeclarationNode.EntityQualifiedNameNode.Name );

            convertSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( convertSourceCodeContext.CurrentIndentationAmount ) + "}" );

            cSharpOutput.WriteLine();
        }

        private static void WriteConvertOverloadMethod( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            var convertOverloadSourceCodeContext = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine( "".PadLeft( convertOverloadSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            cSharpOutput.WriteLine( "".PadLeft( convertOverloadSourceCodeContext.CurrentIndentationAmount ) + "///" );
            cSharpOutput.WriteLine( "".PadLeft( convertOverloadSourceCodeContext.CurrentIndentationAmount ) + "/// Convert from Service Entity {0}", entityDeclarationNode.EntityQualifiedNameNode.Name );
            cSharpOutput.WriteLine( "".PadLeft( convertOverloadSourceCodeContext.CurrentIndentationAmount ) + "///" );
            cSharpOutput.WriteLine( "".PadLeft( convertOverloadSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );

            // Emits the protected static Convert overload, which fills a given domain object from
            // a service model and returns it. With data values, it looks up by the first value
            // line's property, and only when that string is non-empty; otherwise the object comes
            // back unchanged. Without data values, it copies every member group, skipping the id
            // property.
            cSharpOutput.WriteLine( "".PadLeft( convertOverloadSourceCodeContext.CurrentIndentationAmount ) + "protected static {0}{1} Convert( {0}{1} rehydrated{1}, {1} {2} ) {{", convertOverloadSourceCodeContext.Project.ProjectName, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

            convertOverloadSourceCodeContext.IncreaseTab();
            if ( entityDeclarationNode.EntityDeclarationBodyNode.DataValuesDeclarationNode != null )
            {
                // First() throws InvalidOperationException during generation if the data-values
                // block has no value assignment or the first assignment has no lines. The
                // PropertyName of that first line becomes both the FindBy method name and the
                // lookup key.
                var defaultValueNode = entityDeclarationNode.EntityDeclarationBodyNode.DataValuesDeclarationNode.DataValuesDeclarationBodyNode
                    .ValueAssignmentDeclarationNodes.First().ValueAssignmentDeclarationBodyNode.ValueAssignmentDeclarationLineNodes.First();

                cSharpOutput.WriteLine( "".PadLeft( convertOverloadSourceCodeContext.CurrentIndentationAmount ) + "if ( !string.IsNullOrEmpty( {0}.{1} ) ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), defaultValueNode.PropertyName );

                convertOverloadSourceCodeContext.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( convertOverloadSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0} = {1}{0}.FindBy{2}( {3}.{2} );", entityDeclarationNode.EntityQualifiedNameNode.Name, convertOverloadSourceCodeContext.Project.ProjectName, defaultValueNode.PropertyName, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

                convertOverloadSourceCodeContext.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( convertOverloadSourceCodeContext.CurrentIndentationAmount ) + "}" );
            }
            else
            {
                if ( entityDeclarationNode.IsADerivedEntity )
                {
                    // For a derived entity, the domain object is viewed as the base alias type and
                    // passed to Convert. The derived overload's first parameter needs the derived
                    // model type, so the call binds to the base class's protected overload, which
                    // fills the base members. The result is then cast back to the derived alias.
                    cSharpOutput.WriteLine( "".PadLeft( convertOverloadSourceCodeContext.CurrentIndentationAmount ) + "var rehydrated{0} = ( {1}{0} )rehydrated{2};", entityDeclarationNode.BaseEntityQualifiedName.Name, convertOverloadSourceCodeContext.Project.ProjectName, entityDeclarationNode.EntityQualifiedNameNode.Name );
                    cSharpOutput.WriteLine( "".PadLeft( convertOverloadSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0} = ( {1}{0} )Convert( rehydrated{2}, {3} );", entityDeclarationNode.EntityQualifiedNameNode.Name, convertOverloadSourceCodeContext.Project.ProjectName, entityDeclarationNode.BaseEntityQualifiedName.Name, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
                }

                var cloneableVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.CloneableDataTypeVariableDeclarationNodes.ToList();
                cloneableVariableDeclarationNodes.AddRange( entityDeclarationNode.EntityDeclarationBodyNode.NonCloneableVariableDeclarationNodes );

                foreach ( var variableDeclarationNode in cloneableVariableDeclarationNodes )
                {
                    // The id property is never copied from the service model, so an object
                    // obtained through Load keeps its stored id.
                    if ( variableDeclarationNode.VariableName != entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty )
                    {
                        // Unlike Initialize, ALDENORFile is not grouped with the wrapped types
                        // here. It gets its own two-argument Convert call below.
                        switch ( variableDeclarationNode.CSharpDataType )
                        {
                            case "Currency":
                            case "NullableCurrency":
                            case "Sequence":
                            case "SecuredText":
                                WriteConvertRenravelTypeAssignment( cSharpOutput, convertOverloadSourceCodeContext, entityDeclarationNode, variableDeclarationNode.VariableName, variableDeclarationNode.CSharpDataType );
                                break;
                            case "NullableDate":
                            case "NullableDecimal":
                            case "NullableInteger":
                                WriteConvertAssignment( cSharpOutput, convertOverloadSourceCodeContext, entityDeclarationNode, variableDeclarationNode.VariableName );
                                break;
                            // ALDENORFile's Convert also receives the value already on the domain
                            // object, so the result can depend on what is stored as well as on the
                            // incoming value.
                            case "ALDENORFile":
                                cSharpOutput.WriteLine( "".PadLeft( convertOverloadSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0}.{1} = {2}.Convert( {3}.{1}, rehydrated{0}.{1} );", entityDeclarationNode.EntityQualifiedNameNode.Name, variableDeclarationNode.VariableName, variableDeclarationNode.CSharpDataType, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
                                break;
                            default:
                                if ( variableDeclarationNode.IsAChildEntityReference )
                                {
                                    WriteConvertEntityAssignment( cSharpOutput, convertOverloadSourceCodeContext, entityDeclarationNode, variableDeclarationNode.VariableName, variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name );
                                }
                                else
                                {
                                    WriteConvertAssignment( cSharpOutput, convertOverloadSourceCodeContext, entityDeclarationNode, variableDeclarationNode.VariableName );
                                }
                                break;
                        }
                    }
                }

                // Foreign keys follow the same three cases as in Initialize: the parent id is
                // copied, a YesNoQuestion value is copied, and any other entity reference is
                // converted through ServiceModelFactory.
                foreach ( var variableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ForeignKeyVariableDeclarationNodes )
                {
                    if ( variableDeclarationNode.IsReferenceToTheParentEntity )
                    {
                        WriteConvertAssignment( cSharpOutput, convertOverloadSourceCodeContext, entityDeclarationNode, variableDeclarationNode.NameOfParentId );
                    }
                    else if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "YesNoQuestion" )
                    {
                        WriteConvertAssignment( cSharpOutput, convertOverloadSourceCodeContext, entityDeclarationNode, variableDeclarationNode.VariableName );
                    }
                    else
                    {
                        WriteConvertEntityAssignment( cSharpOutput, convertOverloadSourceCodeContext, entityDeclarationNode, variableDeclarationNode.VariableName, variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name );
                    }
                }

                // Change types mirror Initialize as well, but convert in the other direction, from
                // service model to domain model, onto rehydrated{Name}.
                foreach ( var changeTypeVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChangeTypeVariableDeclarationNodes )
                {
                    if ( !changeTypeVariableDeclarationNode.IsAForeignKey )
                    {
                        if ( changeTypeVariableDeclarationNode.IsChangeListItemTypeDeclaration )
                        {
                            WriteConvertListAssignment( cSharpOutput, convertOverloadSourceCodeContext, entityDeclarationNode, changeTypeVariableDeclarationNode.NewPropertyName, changeTypeVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.Name );
                        }
                        else
                        {
                            WriteConvertEntityAssignment( cSharpOutput, convertOverloadSourceCodeContext, entityDeclarationNode, changeTypeVariableDeclarationNode.NewPropertyName, changeTypeVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name );
                        }
                    }
                    else
                    {
                        WriteConvertAssignment( cSharpOutput, convertOverloadSourceCodeContext, entityDeclarationNode, changeTypeVariableDeclarationNode.NewPropertyName );
                    }
                }

                foreach ( var childEntityListDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes )
                {
                    WriteConvertListAssignment( cSharpOutput, convertOverloadSourceCodeContext, entityDeclarationNode, childEntityListDeclarationNode.ListVariableName, childEntityListDeclarationNode.EntityQualifiedNameNode.Name );
                }

                foreach ( var entityListDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes )
                {
                    WriteConvertListAssignment( cSharpOutput, convertOverloadSourceCodeContext, entityDeclarationNode, entityListDeclarationNode.ListVariableName, entityListDeclarationNode.ListItemDataTypeNameNode.Name );
                }
            }

            cSharpOutput.WriteLine();
            // Both data-value and plain branches end here, so the overload always returns the
            // local rehydrated{Name}, whether it was replaced by FindBy, converted through the
            // base, or only filled in.
            cSharpOutput.WriteLine( "".PadLeft( convertOverloadSourceCodeContext.CurrentIndentationAmount ) + "return rehydrated{0};", entityDeclarationNode.EntityQualifiedNameNode.Name );

            convertOverloadSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( convertOverloadSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// Writes "rehydrated{Name}.P = &lt;camel-cased entity name&gt;.P;", a direct copy from the
        /// service model onto the domain object.
        /// </summary>
        private static void WriteConvertAssignment( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode, string variableName )
        {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0}.{1} = {2}.{1};", entityDeclarationNode.EntityQualifiedNameNode.Name, variableName, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
        }

        /// <summary>
        /// Writes a null-guarded list conversion. A null list on the service model emits no
        /// assignment, so the domain object's existing list is left unchanged rather than cleared.
        /// Otherwise each element goes through ServiceModelFactory.ConvertToEntity and is cast to
        /// the {ProjectName}{type} alias.
        /// </summary>
        private static void WriteConvertListAssignment( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode, string variableName, string varibleType )
        {
            var convertListSourceCodeContext = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine( "".PadLeft( convertListSourceCodeContext.CurrentIndentationAmount ) + "if ( {0}.{1} != null ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), variableName );
            convertListSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( convertListSourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0}.{1} = {2}.{1}.Select( serviceModel => ( {3}{4} ) ServiceModelFactory.ConvertToEntity( serviceModel ) ).ToList();", entityDeclarationNode.EntityQualifiedNameNode.Name, variableName, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), convertListSourceCodeContext.Project.ProjectName, varibleType );
            convertListSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( convertListSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// Writes "rehydrated{Name}.X = Currency.Convert( src.X );" or the same for the named type.
        /// How null is treated is left to that type's static Convert.
        /// </summary>
        private static void WriteConvertRenravelTypeAssignment( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode, string variableName, string varibleType )
        {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0}.{1} = {2}.Convert( {3}.{1} );", entityDeclarationNode.EntityQualifiedNameNode.Name, variableName, varibleType, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
        }

        /// <summary>
        /// Converts a single referenced service model to its domain type through
        /// ServiceModelFactory.ConvertToEntity, cast to {ProjectName}{type}. No null test is
        /// emitted, so a null value is passed to ConvertToEntity as it is.
        /// </summary>
        private static void WriteConvertEntityAssignment( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode, string variableName, string variableType )
        {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "rehydrated{0}.{1} = ( {2}{3} ) ServiceModelFactory.ConvertToEntity( {4}.{1} );", entityDeclarationNode.EntityQualifiedNameNode.Name, variableName, sourceCodeContext.Project.ProjectName, variableType, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
        }

        /// <summary>
        /// Writes one closing brace at the current indentation, so the caller must lower the tab to
        /// class level first.
        /// </summary>
        private static void WriteClassClosingBrace( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
        {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// Writes one closing brace at the current indentation. GenerateSource lowers the tab to
        /// its starting level before calling this, so the brace lines up with the namespace line.
        /// </summary>
        private static void WriteNamespaceClosingBrace( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
        {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
        }
    }
}
