/*
 * Generates the C# source of a serializable ValidationResult class for a project's service model
 * layer and writes it to a fixed path under the output folder. OutputClass builds the target path,
 * asks GenerateSource for the complete text, then hands both to FileWriter.Write. GenerateSource
 * emits the text line by line into a StringWriter, prefixing each line with spaces taken from the
 * context's current indentation amount. Every IncreaseTab has a matching DecreaseTab, so each
 * closing brace lands at the same level as its opener. The emitted class carries thirteen ordered
 * data members and converts in both directions between itself and the project's model
 * ValidationResult.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
    /// <summary>
    /// Holds no fields or instance state; both members are static, and the only shared input is the
    /// SourceCodeContext passed through from the caller.
    /// </summary>
    public class ValidationResultServiceModelWriter
    {
        /// <summary>
        /// Entry point for this generator. The whole text is built in memory before
        /// FileWriter.Write is called, so an exception thrown while generating means Write is never
        /// reached.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext )
        {
            // The path is joined with hard-coded backslashes rather than Path.Combine. With
            // OutputPath "C:\Out" and ProjectName "Acme" this gives
            // "C:\Out\Library\Acme\Service\Model\ValidationResult.cs". If OutputPath already ends
            // in a backslash, the result contains a doubled separator.
            var outputPath = sourceCodeContext.OutputPath + @"\Library\" + sourceCodeContext.Project.ProjectName + @"\Service\Model\ValidationResult.cs";
            var source = GenerateSource( sourceCodeContext );
            FileWriter.Write( outputPath, source );
        }

        /// <summary>
        /// Returns the full file text. Indentation is raised and lowered only on the context
        /// returned by CreateCopy, while several lines read the project name straight from
        /// sourceCodeContext. The IncreaseTab calls take the level from the starting value L up to
        /// L+4 inside the null check in Convert, and the final DecreaseTab brings it back to L.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            // Accumulates the generated file in memory. Each WriteLine ends the line with the
            // writer's newline sequence, and the bare WriteLine calls produce the blank lines that
            // separate members.
            var outPutText = new StringWriter();
            // Every indentation step below reads CurrentIndentationAmount from this context, so
            // the IncreaseTab and DecreaseTab calls must be made on it for the padding to change.
            var codeContext = sourceCodeContext.CreateCopy();

            // The serialization namespace is imported at file level, outside the generated
            // namespace, so the DataContract and DataMember attributes emitted later resolve
            // without qualification.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "using System.Runtime.Serialization;" );
            outPutText.WriteLine();
            // This WriteLine overload passes its arguments to string.Format, so the literal brace
            // is written as "{{". With ProjectName "Acme" the output is "namespace
            // Acme.Service.Model {".
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "namespace {0}.Service.Model {{", sourceCodeContext.Project.ProjectName );
            // Members of the generated namespace are indented one step deeper than the namespace
            // line.
            codeContext.IncreaseTab();

            // The generated class is itself named ValidationResult, so the model type of the same
            // name is given an alias prefixed with the project name. For "Acme" this emits "using
            // AcmeValidationResult = Acme.Model.ValidationResult;". The constructor, Initialize
            // and Convert all depend on this alias to tell the two types apart.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "using {0}ValidationResult = {0}.Model.ValidationResult;", sourceCodeContext.Project.ProjectName );
            // Aliases the identity token's service-model type as "<ProjectName>User", for example
            // "AcmeUser". That alias types the OverriddenByUser property, and the generated code
            // relies on the aliased type offering a constructor that takes the model user and a
            // static Convert method.
            outPutText.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "using {0}User = {1};", codeContext.Project.ProjectName, codeContext.IdentityToken.QualifiedName.ServiceModelSpecificQualifiedName );
            outPutText.WriteLine();

            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// Class housing the logic for ValidationResult" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // DataContract opts the class into data-contract serialization, so only the members
            // marked DataMember below are serialized.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "[DataContract]" );
            // This call has no format arguments, so the text is not passed through string.Format
            // and a single literal brace is correct here. Lines that do take arguments must double
            // their braces.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "public class ValidationResult {" );
            // Class members sit two steps below the starting level.
            codeContext.IncreaseTab();

            outPutText.WriteLine();

            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// Default Parameterless Constructor" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // An explicit parameterless constructor has to be emitted because declaring the
            // converting constructor below removes the implicit default one, and callers could no
            // longer create an empty instance.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "public ValidationResult() {}" );

            outPutText.WriteLine();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// " );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// Constructor" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// " );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The converting constructor takes the aliased model type and copies its values
            // through Initialize. It reads the argument's members without a null check, so the
            // argument must not be null.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "public ValidationResult( {0}ValidationResult validationResult ) {{", sourceCodeContext.Project.ProjectName );
            // The constructor body is indented one more step, and the DecreaseTab that follows
            // puts its closing brace back at member level.
            codeContext.IncreaseTab();

            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "Initialize( validationResult );" );

            codeContext.DecreaseTab();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "}" );

            outPutText.WriteLine();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// Id associated with the validation result" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The Order values run from 1 to 13 across the members in the order they are declared
            // here. Data-contract serialization writes members in ascending Order, so renumbering
            // or inserting a member changes the serialized layout that existing consumers expect.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "[DataMember( Order = 1 )]" );
            // Id is the only int member; the other members are strings or bools, apart from the
            // final user reference.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "public int Id { get; set; }" );
            
            outPutText.WriteLine();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// Name Auto-Property" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "[DataMember( Order = 2 )]" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "public string Name { get; set; }" );
            
            outPutText.WriteLine();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// Name Auto-Property" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "[DataMember( Order = 3 )]" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "public string Description { get; set; }" );
            
            outPutText.WriteLine();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// SeverityLevel Auto-Property" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "[DataMember( Order = 4 )]" );
            // SeverityLevel is emitted as a string, so Initialize and Convert copy it as-is with
            // no mapping.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "public string SeverityLevel { get; set; }" );
            
            outPutText.WriteLine();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// Message Auto-Property" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "[DataMember( Order = 5 )]" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "public string Message { get; set; }" );
            
            outPutText.WriteLine();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// Category Auto-Property" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "[DataMember( Order = 6 )]" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "public string Category { get; set; }" );
            
            outPutText.WriteLine();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// Fix Auto-Property" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "[DataMember( Order = 7 )]" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "public string Fix { get; set; }" );
            
            outPutText.WriteLine();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// TestXML Auto-Property" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "[DataMember( Order = 8 )]" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "public string TestXML { get; set; }" );
            
            outPutText.WriteLine();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// IsError Auto-Property" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "[DataMember( Order = 9 )]" );
            // The four bool members take Order values 9 through 12 and default to false on the
            // parameterless-constructed instance.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "public bool IsError { get; set; }" );
            
            outPutText.WriteLine();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// IsSuppressed Auto-Property" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "[DataMember( Order = 10 )]" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "public bool IsSuppressed { get; set; }" );
            
            outPutText.WriteLine();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// IsOverridden Auto-Property" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "[DataMember( Order = 11 )]" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "public bool IsOverridden { get; set; }" );
            
            outPutText.WriteLine();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// IsOverridable Auto-Property" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "[DataMember( Order = 12 )]" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "public bool IsOverridable { get; set; }" );
            
            outPutText.WriteLine();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// OverriddenByUser Auto-Property" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "[DataMember( Order = 13 )]" );
            // Formatted with the project name, so the property braces are doubled. For "Acme" this
            // emits "public AcmeUser OverriddenByUser { get; set; }", which uses the alias
            // declared at the top of the namespace.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "public {0}User OverriddenByUser {{ get; set; }}", codeContext.Project.ProjectName );
  
            outPutText.WriteLine();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// " );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// Initialize Validation" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// " );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // Initialize is private and is called only from the converting constructor. It copies
            // the model's values onto this instance in the model-to-service direction.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "private void Initialize( {0}ValidationResult validationResult ) {{", sourceCodeContext.Project.ProjectName );
            codeContext.IncreaseTab();

            // The assignments appear in alphabetical order rather than in DataMember order. Each
            // of the thirteen members is assigned once, and a member added to the class must also
            // be added here and in Convert.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "Id = validationResult.Id;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "Category = validationResult.Category;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "Description = validationResult.Description;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "Fix = validationResult.Fix;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "IsError = validationResult.IsError;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "IsOverridable = validationResult.IsOverridable;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "IsOverridden = validationResult.IsOverridden;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "IsSuppressed = validationResult.IsSuppressed;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "Message = validationResult.Message;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "Name = validationResult.Name;" );
            // The user reference is the only member that is not copied directly. The generated
            // code wraps it in a new "<ProjectName>User" when it is present and leaves it null
            // when the model value is null, so a missing user never reaches the wrapper's
            // constructor.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "OverriddenByUser = validationResult.OverriddenByUser == null ? null : new {0}User( validationResult.OverriddenByUser );", codeContext.Project.ProjectName );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "SeverityLevel = validationResult.SeverityLevel;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "TestXML = validationResult.TestXML;" );

            // Closes Initialize and returns the indentation to member level.
            codeContext.DecreaseTab();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "}" );

            outPutText.WriteLine();

            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// Convert from Service Entity Validation" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The static Convert runs in the opposite, service-to-model direction. Its parameter
            // is the unqualified ValidationResult, which is the generated service class, and its
            // return type is the aliased model type.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "public static {0}ValidationResult Convert( ValidationResult validationResult ) {{", sourceCodeContext.Project.ProjectName );
            codeContext.IncreaseTab();

            // A null input yields null from Convert before any member is read.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "if ( validationResult == null ) {" );
            // The return inside the null check is the deepest point in the file, at the starting
            // level plus four steps.
            codeContext.IncreaseTab();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "return null;" );
            codeContext.DecreaseTab();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "}" );

            outPutText.WriteLine();

            // The model object is built with its parameterless constructor and then filled member
            // by member, so the generated code needs the model type to expose an accessible
            // parameterless constructor and settable members.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "var rehydratedValidationResult = new {0}ValidationResult();", sourceCodeContext.Project.ProjectName );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "rehydratedValidationResult.Id = validationResult.Id;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "rehydratedValidationResult.Category = validationResult.Category;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "rehydratedValidationResult.Description = validationResult.Description;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "rehydratedValidationResult.Fix = validationResult.Fix;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "rehydratedValidationResult.IsError = validationResult.IsError;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "rehydratedValidationResult.IsOverridable = validationResult.IsOverridable;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "rehydratedValidationResult.IsOverridden = validationResult.IsOverridden;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "rehydratedValidationResult.IsSuppressed = validationResult.IsSuppressed;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "rehydratedValidationResult.Message = validationResult.Message;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "rehydratedValidationResult.Name = validationResult.Name;" );
            // Unlike Initialize, no null check is emitted here; the user reference is handed
            // directly to the aliased user type's static Convert, so whatever that method returns
            // for null becomes the model's value.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "rehydratedValidationResult.OverriddenByUser = {0}User.Convert( validationResult.OverriddenByUser );", sourceCodeContext.Project.ProjectName );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "rehydratedValidationResult.SeverityLevel = validationResult.SeverityLevel;" );
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "rehydratedValidationResult.TestXML = validationResult.TestXML;" );

            outPutText.WriteLine();

            // Returns the filled model instance, which gives the round trip with the converting
            // constructor: model to service through Initialize, and service back to model through
            // Convert.
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "return rehydratedValidationResult;" );

            // Closes Convert and returns the indentation to member level.
            codeContext.DecreaseTab();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "}" );

            // This DecreaseTab and the next close the class and then the namespace, bringing the
            // indentation back to the starting level L.
            codeContext.DecreaseTab();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "}" );

            codeContext.DecreaseTab();
            outPutText.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "}" );

            // The returned string ends with the namespace's closing brace line; OutputClass passes
            // it unchanged to FileWriter.Write.
            return outPutText.ToString();
        }
    }

}
