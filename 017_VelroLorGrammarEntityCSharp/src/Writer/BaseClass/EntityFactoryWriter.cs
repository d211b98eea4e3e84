/*
 * Generates the C# source text of an EntityFactory class for one project and writes it to a file
 * under the output path. OutputClass builds the target path, gets the text from GenerateSource and
 * passes both to FileWriter.Write. GenerateSource writes every emitted line with an indentation
 * prefix taken from a working context whose level rises with IncreaseTab and falls with
 * DecreaseTab; the nineteen raises and nineteen drops balance, so each closing brace lines up with
 * its opener. The emitted class finds model types by simple name in its own assembly, builds them
 * by reflection and can have an instance populate itself from an id.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
    public class EntityFactoryWriter {
        /// <summary>
        /// Entry point: the only caller-visible step here; it composes the path, generates the
        /// whole file in memory and writes it in one call.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            // The path is joined with backslashes. For example, OutputPath "C:\out" and
            // ProjectName "Shop" give C:\out\Library\Shop\Factory\EntityFactory.cs.
            var outputPath = $@"{sourceCodeContext.OutputPath}\Library\{sourceCodeContext.Project.ProjectName}\Factory\EntityFactory.cs";

            var sourceCode = GenerateSource( sourceCodeContext );

            FileWriter.Write( outputPath, sourceCode );
        }

        /// <summary>
        /// Builds the full file text line by line in a StringWriter and returns it as one string;
        /// nothing is written to disk here.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            var sw = new StringWriter();

            // All IncreaseTab and DecreaseTab calls below are made on the object returned by
            // CreateCopy, not on the context passed in.
            var currentSourceCodeContext = sourceCodeContext.CreateCopy();

            // "".PadLeft(n) yields n spaces, so with an indentation amount of 4 this line becomes
            // "    using System;". The same prefix pattern is used for every emitted line below.
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "using System;" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "using System.Linq;" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "using System.Reflection;" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "using System.Collections.Generic;" );
            sw.WriteLine();

            // The emitted code names BaseEntity without qualification, so it must resolve through
            // one of these using directives.
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + $"using {currentSourceCodeContext.Project.ProjectName}.Model;" );
            sw.WriteLine();

            // Unlike the other lines, this call uses the WriteLine(format, arg) overload: {0} is
            // replaced by the project name and {{ becomes a single brace. With ProjectName "Shop"
            // the output is "namespace Shop.Factory {". Lines written without an argument are not
            // formatted, so their single braces stay as written.
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "namespace {0}.Factory {{", currentSourceCodeContext.Project.ProjectName );

            // Raised once for the class declaration and again below for its members; both are
            // dropped at the end, just before the matching closing braces.
            currentSourceCodeContext.IncreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "public class EntityFactory {" );

            currentSourceCodeContext.IncreaseTab();

            sw.WriteLine();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// <summary>" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "///" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// Creates an instance of a Model class" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "///" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// </summary>" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// <param name=\"className\">Name of model class</param>" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// <returns>An instantiated instance of the requested Model class</returns>" );
            // Emitted public method: a null name returns null; any other name is resolved to a
            // full type name and handed to CreateEntity.
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "public static BaseEntity CreateInstance( string className ) {" );
            currentSourceCodeContext.IncreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "if ( className == null ) {" );
            currentSourceCodeContext.IncreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "return null;" );

            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );
            sw.WriteLine();

            // When GetFullName finds no matching type it returns null, and CreateEntity then
            // returns null too, so an unknown class name yields null rather than an exception.
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "return CreateEntity( GetFullName( className ) );" );

            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );
            sw.WriteLine();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// <summary>" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "///" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// Creates a List of a Model class" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "///" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// </summary>" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// <param name=\"className\"></param>" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// <returns></returns>" );
            // Emitted public method that resolves the named class the same way as CreateInstance
            // and then calls the private generic CreateList.
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "public static List<BaseEntity> CreateList( string className ) {" );
            currentSourceCodeContext.IncreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "if ( className == null ) {" );
            currentSourceCodeContext.IncreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "return null;" );

            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );
            sw.WriteLine();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "var entityInstance = CreateEntity( GetFullName( className ) );" );

            // entityInstance has the static type BaseEntity, so T in CreateList<T> is inferred as
            // BaseEntity at compile time; the result is an empty List<BaseEntity> whatever class
            // was named, including when the instance is null.
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "return CreateList( entityInstance );" );

            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );
            sw.WriteLine();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// <summary>" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "///" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// Creates an instance of Model class" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "///" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// </summary>" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// <param name=\"entityName\">Fully qualified name of the Model class</param>" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// <returns>An instantiated instance of the requested Model class</returns>" );
            // Emitted internal method that returns null for a null name and otherwise defers to
            // CreateEntityUsingReflection.
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "internal static BaseEntity CreateEntity( string entityName ) {" );
            currentSourceCodeContext.IncreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "if ( entityName != null ) {" );
            currentSourceCodeContext.IncreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "return CreateEntityUsingReflection( entityName );" );

            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "return null;" );

            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );
            sw.WriteLine();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "///  <summary>" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "///" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "///  Creates an instance of Model class and populates it." );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "///" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "///  </summary>" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "///  <param name=\"entityName\">Fully qualified name of the Model class</param>" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// <param name=\"entityId\">Entity's unique identifier.</param>" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// <returns>An instantiated instance of the requested Model class</returns>" );
            // Emitted overload that takes an int id; a string-id twin follows with the same body
            // apart from the id type.
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "internal static BaseEntity CreatePopulatedEntity( string entityName, int entityId ) {" );
            currentSourceCodeContext.IncreaseTab();

            // Type.GetType with a namespace-qualified name and no assembly name searches the
            // calling assembly and the core library, which here is the assembly that holds the
            // generated factory.
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "var entityType = Type.GetType( entityName );" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "if ( entityType != null ) {" );
            currentSourceCodeContext.IncreaseTab();

            // Passing new object[] { true } makes Activator pick a constructor that takes one
            // bool, unlike CreateEntityUsingReflection, which uses the parameterless constructor.
            // The populated entity comes from PopulateInstance on that instance.
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "var entity = ( BaseEntity ) Activator.CreateInstance( entityType, new object[] { true } );" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "if ( entity != null ) {" );
            currentSourceCodeContext.IncreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "return entity.PopulateInstance( entityId );" );

            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );

            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );

            // Reached when the type name does not resolve or no instance came back, so these
            // methods throw an ApplicationException naming the entity instead of returning null as
            // CreateEntity does.
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "throw new ApplicationException( string.Format( \"Unable to create entity '{0}'.\", entityName ) );" );

            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );
            sw.WriteLine();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "///  <summary>" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "///" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "///  Creates an instance of Model class and populates it." );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "///" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "///  </summary>" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "///  <param name=\"entityName\">Fully qualified name of the Model class</param>" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// <param name=\"entityObjectId\">Entity's unique identifier.</param>" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "/// <returns>An instantiated instance of the requested Model class</returns>" );
            // Same flow as the int overload above; only the id passed to PopulateInstance differs,
            // so a change to one body should be mirrored in the other.
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "internal static BaseEntity CreatePopulatedEntity( string entityName, string entityObjectId ) {" );
            currentSourceCodeContext.IncreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "var entityType = Type.GetType( entityName );" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "if ( entityType != null ) {" );
            currentSourceCodeContext.IncreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "var entity = ( BaseEntity ) Activator.CreateInstance( entityType, new object[] { true } );" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "if ( entity != null ) {" );
            currentSourceCodeContext.IncreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "return entity.PopulateInstance( entityObjectId );" );

            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );

            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );

            // As in the int overload, an unresolved type ends in an ApplicationException carrying
            // the entity name.
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "throw new ApplicationException( string.Format( \"Unable to create entity '{0}'.\", entityName ) );" );

            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );
            sw.WriteLine();

            // Emitted helper that uses the parameterless constructor and returns null, not an
            // exception, when the type name does not resolve.
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "private static BaseEntity CreateEntityUsingReflection( string entityName ) {" );
            currentSourceCodeContext.IncreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "var entityType = Type.GetType( entityName );" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "if ( entityType != null ) {" );
            currentSourceCodeContext.IncreaseTab();
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "return ( BaseEntity ) Activator.CreateInstance( entityType );" );

            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "return null;" );

            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );
            sw.WriteLine();

            // Emitted helper that turns a simple class name into the full name that Type.GetType
            // needs.
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "private static string GetFullName( string className ) {" );
            currentSourceCodeContext.IncreaseTab();
            // Scans every type in the executing assembly for a case-sensitive match on the simple
            // name, skipping types with no namespace and any namespace containing "Service". For
            // example, "Customer" matches Shop.Model.Customer and gives "Shop.Model.Customer", but
            // never Shop.Service.Customer. With several matches, FirstOrDefault takes the first in
            // GetTypes order.
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "var type = Assembly.GetExecutingAssembly().GetTypes().FirstOrDefault( t => t.Name == className && t.Namespace != null && !t.Namespace.Contains( \"Service\" ) );" );

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "if ( type == null ) {" );
            currentSourceCodeContext.IncreaseTab();
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "return null;" );

            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "return type.FullName;" );

            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );
            sw.WriteLine();

            // Emitted generic helper constrained to BaseEntity; its argument only supplies T, and
            // the list it returns is always new and empty.
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "private static List<T> CreateList<T>( T type ) where T : BaseEntity {" );
            currentSourceCodeContext.IncreaseTab();
            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "return new List<T>();" );

            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );

            // Drops the level raised for the class body so the class's closing brace lines up with
            // its declaration; the next drop does the same for the namespace.
            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );

            currentSourceCodeContext.DecreaseTab();

            sw.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + "}" );
            sw.WriteLine();

            // The returned text ends with a blank line after the namespace's closing brace.
            return sw.ToString();
        }
    }
}
