/*
 * Generates the C# source of a ValidationResult model class for the project described by a
 * SourceCodeContext and writes it into that project's Model folder. OutputClass builds the target
 * path, asks GenerateSource for the text and passes both to FileWriter.Write. GenerateSource
 * appends the generated file line by line to a StringWriter and prefixes each line with spaces
 * counted from a copied context, whose indentation it raises and lowers around the emitted blocks.
 * The project name, the identity token's ModelType and its UniqueIdentifierType choose the user
 * alias, the type of OverriddenByUserId and how the user is lazily loaded. The emitted class pairs
 * id properties with cached, lazily loaded objects and adds static helpers that forward to
 * ValidationResultRepository.
 */
namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using VelroLor.Grammar.Common;
    using VelroLor.Grammar.Common.Utility;
    using VelroLor.Grammar.Common.CodeContext;

    /// <summary>
    /// The class has no fields and both methods are static, so all per-run data comes in through
    /// the SourceCodeContext argument and separate calls share nothing through this class.
    /// </summary>
    public class ValidationResultWriter {
		/// <summary>
		/// Entry point for producing ValidationResult.cs. The context must carry OutputPath and
		/// Project, plus an IdentityToken whose ModelType, QualifiedName, UniqueIdentifierType and
		/// UniqueIdentifier GenerateSource reads. FileWriter.Write is reached only after the whole
		/// text has been built.
		/// </summary>
		public static void OutputClass( SourceCodeContext sourceCodeContext ) {
			// Joins the parts with backslashes into a fixed layout. For example, OutputPath "out"
			// and ProjectName "Shop" give "out\Library\Shop\Model\ValidationResult.cs", which
			// matches the Shop.Model namespace emitted further down.
			var path = $@"{sourceCodeContext.OutputPath}\Library\{sourceCodeContext.Project.ProjectName}\Model\ValidationResult.cs";
			// The whole file is assembled in memory first. GenerateSource does no file I/O, so an
			// exception thrown while building the text stops this method before the write.
			var source = GenerateSource( sourceCodeContext );
            
			// Called once with the finished text, so a write failure surfaces here rather than
			// inside generation.
			FileWriter.Write( path, source );
		}
		

		/// <summary>
		/// Returns the complete generated file as one string. Every emitted line is
		/// string.Empty.PadLeft(n) plus the code text, and PadLeft fills with spaces, so n is the
		/// indentation in characters. With CurrentIndentationAmount at 4, the first line becomes "
		/// using System;". Each IncreaseTab has a matching DecreaseTab, so the closing braces come
		/// out at the same depth as their openers.
		/// </summary>
		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
			var sourceWriter = new StringWriter();

			// All IncreaseTab and DecreaseTab calls below act on the object CreateCopy returns,
			// not on the sourceCodeContext argument. Reading values such as Project and
			// IdentityToken goes through the same copy.
			var instanceSourceCodeContext = sourceCodeContext.CreateCopy();

			// The usings start at whatever indentation the copy begins with; nothing here resets
			// it to zero, so a context that already carries indentation shifts the whole generated
			// file right.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"using System;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"using System.Collections.Generic;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"using System.IO;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"using System.Linq;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"using System.Xml;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"using System.Xml.Serialization;" );
			sourceWriter.WriteLine();
			// Core namespaces the generated class depends on for YesNoQuestion, EventRegistration,
			// RepositoryStatus, the exception type and the repositories, written as literal text
			// with no check that they exist.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"using VelroLor.Core.Common.Model;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"using VelroLor.Core.CustomException;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"using VelroLor.Core.Process;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"using VelroLor.Core.Repository;" );
			sourceWriter.WriteLine();
			// Emits preprocessor directives into the generated file, so the JsonIgnore attribute
			// used later resolves through Newtonsoft.Json when the generated project compiles for
			// NET472 and through System.Text.Json.Serialization for NET5_0. The extra tab only
			// affects layout.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"#if NET472" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"using Newtonsoft.Json;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"#elif NET5_0" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"using System.Text.Json.Serialization;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"#endif" );
			sourceWriter.WriteLine();

            // Seeded with "VelroLor.Core.Common" and the project's own name so the loop below
            // never emits a ".Model" using for them: the generated file already lives in
            // ProjectName.Model, and the core namespace is handled by the fixed usings above.
            var qualifierNameSpacesUsed = new List<string> { "VelroLor.Core.Common", instanceSourceCodeContext.Project.ProjectName };
            // Emits one "using X.Model;" per distinct namespace, in first-seen order, and records
            // each one so it is not repeated. Namespaces A, A, B produce "using A.Model;" and then
            // "using B.Model;", two lines in all; an empty collection adds none.
            foreach ( var qualifiedName in instanceSourceCodeContext.Project.RenravelProvidedQualifiedNames ) {
                if ( !qualifierNameSpacesUsed.Contains( qualifiedName.Namespace ) ) {
                    // These lines are written without the PadLeft prefix that the surrounding
                    // lines use.
                    sourceWriter.WriteLine( $@"using {qualifiedName.Namespace}.Model;" );
                    qualifierNameSpacesUsed.Add( qualifiedName.Namespace );
                }
            }

			sourceWriter.WriteLine();
			// Project-specific CustomException and Repository namespaces, where the generated code
			// expects ValidationResultException and ValidationResultRepository.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + $@"using {instanceSourceCodeContext.Project.ProjectName}.CustomException;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + $@"using {instanceSourceCodeContext.Project.ProjectName}.Repository;" );
			sourceWriter.WriteLine();

			// Opens the generated namespace. In an interpolated string "{{" yields a single "{",
			// so project "Shop" produces "namespace Shop.Model {"; the brace is closed by the last
			// WriteLine in this method.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + $@"namespace {instanceSourceCodeContext.Project.ProjectName}.Model {{" );
			// From here to the matching DecreaseTab before the final brace, everything is one
			// level inside the namespace.
			instanceSourceCodeContext.IncreaseTab();
			// Chooses the target of the user alias. When ModelType is exactly "DataTransfer"
			// (case-sensitive), the alias points at the DataTransferSpecificQualifiedName; any
			// other value, including null, uses the ModelSpecificQualifiedName. Project "Shop"
			// yields "using ShopUser = ...;" inside the namespace, and every later
			// "{ProjectName}User" refers to this alias.
			if ( instanceSourceCodeContext.IdentityToken.ModelType == "DataTransfer" ) {
				sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + $@"using {instanceSourceCodeContext.Project.ProjectName}User = {instanceSourceCodeContext.IdentityToken.QualifiedName.DataTransferSpecificQualifiedName};" );
			} else {
				sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + $@"using {instanceSourceCodeContext.Project.ProjectName}User = {instanceSourceCodeContext.IdentityToken.QualifiedName.ModelSpecificQualifiedName};" );
			}
			sourceWriter.WriteLine();

			// Opens the generated class. Members from here on sit two levels below the copy's
			// starting indentation.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public class ValidationResult {" );
			instanceSourceCodeContext.IncreaseTab();
			// Explicit public parameterless constructor, which XmlSerializer needs when ToString
			// serializes this type.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public ValidationResult() {}" );
			sourceWriter.WriteLine();

			// Plain auto-properties with no validation. Name, Description, SeverityLevel, Message,
			// Category, Fix and TestXML are carried through storage and serialization as-is.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public string Name { get; set; }" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public string Description { get; set; }" );
			// The Is...Id values are nullable foreign keys. The lazy getters below use
			// GetValueOrDefault, so null and 0 both count as "no value" and never trigger a load.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public int? IsErrorId { get; set; }" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public int? IsSecurityErrorId { get; set; }" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public string SeverityLevel { get; set; }" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public string Message { get; set; }" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public string Category { get; set; }" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public string Fix { get; set; }" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public string TestXML { get; set; }" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public int? IsSuppressedId { get; set; }" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public int? IsOverriddenId { get; set; }" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public int? IsOverridableId { get; set; }" );
			// The type of OverriddenByUserId follows the identity token: exactly "Text" gives
			// string, anything else gives int?. This choice must agree with the branch in the
			// OverriddenByUser getter and with the type of the member named by UniqueIdentifier,
			// or the generated class will not compile.
			if ( instanceSourceCodeContext.IdentityToken.UniqueIdentifierType == "Text" ) {
				sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public string OverriddenByUserId { get; set; }" );
			} else {
				sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public int? OverriddenByUserId { get; set; }" );
			}
			// Id and EventRegistrationId are non-nullable ints, so their "unset" value is 0. Load
			// and the EventRegistration getter both treat 0 as meaning nothing to fetch.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public int Id { get; set; }" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public int EventRegistrationId { get; set; }" );
			sourceWriter.WriteLine();

			// The region groups the cached backing fields and the properties that fill them on
			// demand from the ids above.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"#region Lazy Loading Support" );
			sourceWriter.WriteLine();

			// Cache fields for the navigation properties. Each stays null until its getter loads
			// it or its setter assigns it, and once non-null it is returned without another load.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"private YesNoQuestion _isError;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"private YesNoQuestion _isSecurityError;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"private YesNoQuestion _isSuppressed;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"private YesNoQuestion _isOverridden;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"private YesNoQuestion _isOverridable;" );
			// Typed with the project-specific alias emitted inside the namespace, so for project
			// "Shop" the field is "private ShopUser _overriddenByUser;".
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + $@"private {instanceSourceCodeContext.Project.ProjectName}User _overriddenByUser;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"private EventRegistration _eventRegistration;" );
			sourceWriter.WriteLine();

			// Lazy navigation property over IsErrorId. The getter loads at most once per instance
			// and after that returns the cached value; the setter keeps the cache and the id in
			// step for non-null values.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public YesNoQuestion IsError {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"get {" );
			instanceSourceCodeContext.IncreaseTab();
			// A load happens only when all three hold: the id is non-zero, nothing is cached yet
			// and RepositoryStatus.QueriesAllowed is true. With IsErrorId = 5 and queries
			// disallowed, the getter returns null without touching the repository; a later read
			// with queries allowed loads record 5.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if( IsErrorId.GetValueOrDefault() != 0 && _isError == null && RepositoryStatus.QueriesAllowed ) {" );
			instanceSourceCodeContext.IncreaseTab();
			// The condition has already ruled out null and 0, so GetValueOrDefault here just
			// unwraps the int? for YesNoQuestion.Load.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"_isError = YesNoQuestion.Load( IsErrorId.GetValueOrDefault() );" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"return _isError;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			// A null assignment sets IsErrorId to null. A non-null assignment caches the object
			// and takes the id from it, so the next getter call returns it without a query.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"set {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if( value == null ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"IsErrorId = null;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"else {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"_isError = value;" );
			// The id comes from GetPrimaryKeyIdValue on the assigned object, so the stored foreign
			// key always matches the object just cached.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"IsErrorId = value.GetPrimaryKeyIdValue();" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			// Three closing braces at falling depth end the if/else, the setter and the property;
			// each DecreaseTab comes before its brace so the brace lines up with its opener.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine();

			// Same lazy-load and setter pattern as IsError, backed by IsSecurityErrorId and
			// _isSecurityError.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public YesNoQuestion IsSecurityError {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"get {" );
			instanceSourceCodeContext.IncreaseTab();
			// The guard order matters only for cost: the id and cache checks are cheap and come
			// before the QueriesAllowed check.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if( IsSecurityErrorId.GetValueOrDefault() != 0 && _isSecurityError == null && RepositoryStatus.QueriesAllowed ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"_isSecurityError = YesNoQuestion.Load( IsSecurityErrorId.GetValueOrDefault() );" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"return _isSecurityError;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"set {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if( value == null ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"IsSecurityErrorId = null;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"else {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"_isSecurityError = value;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"IsSecurityErrorId = value.GetPrimaryKeyIdValue();" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine();

			// Same pattern over IsSuppressedId. RaiseErrors reads and rewrites this property, so
			// reading it there may trigger a YesNoQuestion.Load per result the first time.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public YesNoQuestion IsSuppressed {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"get {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if( IsSuppressedId.GetValueOrDefault() != 0 && _isSuppressed == null && RepositoryStatus.QueriesAllowed ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"_isSuppressed = YesNoQuestion.Load( IsSuppressedId.GetValueOrDefault() );" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"return _isSuppressed;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"set {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if( value == null ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"IsSuppressedId = null;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"else {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"_isSuppressed = value;" );
			// Assigning YesNoQuestion.No in RaiseErrors passes through here, so IsSuppressedId is
			// updated to that object's primary key at the same moment.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"IsSuppressedId = value.GetPrimaryKeyIdValue();" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine();

			// Same pattern over IsOverriddenId. Override writes this property, and RaiseErrors and
			// ContainsError read it to exclude overridden errors.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public YesNoQuestion IsOverridden {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"get {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if( IsOverriddenId.GetValueOrDefault() != 0 && _isOverridden == null && RepositoryStatus.QueriesAllowed ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"_isOverridden = YesNoQuestion.Load( IsOverriddenId.GetValueOrDefault() );" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"return _isOverridden;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"set {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if( value == null ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"IsOverriddenId = null;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"else {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"_isOverridden = value;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"IsOverriddenId = value.GetPrimaryKeyIdValue();" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine();

			// Same pattern over IsOverridableId. Override reads it to decide which stored results
			// may have their overridden state changed.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public YesNoQuestion IsOverridable {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"get {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if( IsOverridableId.GetValueOrDefault() != 0 && _isOverridable == null && RepositoryStatus.QueriesAllowed ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"_isOverridable = YesNoQuestion.Load( IsOverridableId.GetValueOrDefault() );" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"return _isOverridable;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"set {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if( value == null ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"IsOverridableId = null;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"else {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"_isOverridable = value;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"IsOverridableId = value.GetPrimaryKeyIdValue();" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine();

			// Keeps both XML and JSON serialization from following the registration navigation
			// property. The YesNoQuestion properties above have no such attribute.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"[XmlIgnore, JsonIgnore]" );
			// Lazy navigation to the owning registration, keyed by the non-nullable
			// EventRegistrationId.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public EventRegistration EventRegistration {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"get {" );
			instanceSourceCodeContext.IncreaseTab();
			// EventRegistrationId is a plain int, so the guard compares it with 0 directly instead
			// of calling GetValueOrDefault.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if( EventRegistrationId != 0 && _eventRegistration == null && RepositoryStatus.QueriesAllowed ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"_eventRegistration = EventRegistration.Load( EventRegistrationId );" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"return _eventRegistration;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"set {" );
			instanceSourceCodeContext.IncreaseTab();
			// The cache is assigned before the null check, so a null assignment empties the cache
			// while leaving EventRegistrationId unchanged. A non-null value copies its
			// EventRegistrationId into this object.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"_eventRegistration = value;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if( value != null ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"EventRegistrationId = value.EventRegistrationId;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine();

			// Same ignore attributes as EventRegistration, applied to the user navigation
			// property, whose type is the "{ProjectName}User" alias.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"[XmlIgnore, JsonIgnore]" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + $@"public {instanceSourceCodeContext.Project.ProjectName}User OverriddenByUser {{" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"get {" );
			instanceSourceCodeContext.IncreaseTab();
			// The emptiness test must match the type chosen for OverriddenByUserId:
			// string.IsNullOrEmpty for "Text", GetValueOrDefault() != 0 for the int? case. Both
			// branches call LoadIdentityUser on the alias type with the matching argument type.
			if ( instanceSourceCodeContext.IdentityToken.UniqueIdentifierType == "Text" ) {
				sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + $@"if ( !string.IsNullOrEmpty( OverriddenByUserId ) && _overriddenByUser == null && RepositoryStatus.QueriesAllowed ) {{" );
				// Each branch opens one extra indentation level for the body of the if it just
				// emitted; the shared DecreaseTab after the branches closes it, so exactly one
				// increase happens on either path.
				instanceSourceCodeContext.IncreaseTab();
				sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + $@"_overriddenByUser = {instanceSourceCodeContext.Project.ProjectName}User.LoadIdentityUser( OverriddenByUserId );" );
			} else {
				sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + $@"if ( OverriddenByUserId.GetValueOrDefault() != 0 && _overriddenByUser == null && RepositoryStatus.QueriesAllowed ) {{" );
				instanceSourceCodeContext.IncreaseTab();
				sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + $@"_overriddenByUser = {instanceSourceCodeContext.Project.ProjectName}User.LoadIdentityUser( OverriddenByUserId.GetValueOrDefault() );" );
			}
			// Balances the IncreaseTab taken inside whichever branch ran above, bringing the
			// closing brace back to the if's level.
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"return _overriddenByUser;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"set {" );
			instanceSourceCodeContext.IncreaseTab();
			// Caches the assigned user first, including null, then mirrors its identifier into
			// OverriddenByUserId, or clears the id when the value is null.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"_overriddenByUser = value;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if( value == null ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"OverriddenByUserId = null;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"else {" );
			instanceSourceCodeContext.IncreaseTab();
			// The member name is inserted verbatim from IdentityToken.UniqueIdentifier. With
			// "UserId", the line becomes "OverriddenByUserId = value.UserId;", so that member's
			// type has to fit the OverriddenByUserId type chosen earlier.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + $@"OverriddenByUserId = value.{instanceSourceCodeContext.IdentityToken.UniqueIdentifier};" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine();

			// Ends the region; the static helpers that follow all forward to
			// ValidationResultRepository or work on lists of results.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"#endregion" );
			sourceWriter.WriteLine();

			// Thin static pass-through. The generated class adds no filtering, so callers get
			// whatever query ValidationResultRepository.NoTrackingQueryAll returns.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public static IQueryable<ValidationResult> NoTrackingQueryAll() {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"return ValidationResultRepository.NoTrackingQueryAll();" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine();

			// Persists a registration's results. A non-empty list is stored; a null or empty list
			// instead asks the repository to remove the registration's results, so passing an
			// empty list clears what was stored before.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public static void Store( List<ValidationResult> validationResults, EventRegistration eventRegistration ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if( validationResults != null && validationResults.Any() ) {" );
			instanceSourceCodeContext.IncreaseTab();
			// The stored results returned by the repository replace the list's contents in place.
			// The caller's own list reference ends up holding the stored objects, which is how
			// values assigned during storage reach the caller.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"var storedValidationResults = ValidationResultRepository.StoreValidationResults( validationResults, eventRegistration );" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"validationResults.Clear();" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"validationResults.AddRange( storedValidationResults );" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"else {" );
			instanceSourceCodeContext.IncreaseTab();
			// Reached for both null and empty input, and eventRegistration is passed through
			// without a null check.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"ValidationResultRepository.RemoveValidationResults( eventRegistration );" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine();

			// Only a non-null, non-empty list reaches the repository; null or empty input returns
			// without any call.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public static void Update( List<ValidationResult> validationResults ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if( validationResults != null && validationResults.Any() ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"ValidationResultRepository.UpdateValidationResults( validationResults );" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine();

			// Marks stored results as overridden or not by one user. A null executingUser is
			// replaced with the system user. Every overridable result on the registration whose Id
			// appears in validationResults is set to Yes with that user; every other overridable
			// one is set to No with no user.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + $@"public static void Override( {instanceSourceCodeContext.Project.ProjectName}User executingUser, EventRegistration eventRegistration, List<ValidationResult> validationResults ) {{" );
			instanceSourceCodeContext.IncreaseTab();
			// Replaces a null user before any result is touched, so OverriddenByUser is never set
			// to a null executingUser on the Yes path.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if ( executingUser == null ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + $@"executingUser = {instanceSourceCodeContext.Project.ProjectName}User.LoadSystemIdentityUser();" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			// With either argument null, nothing is changed and nothing is persisted; only the
			// user default above has taken effect.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if ( eventRegistration != null && validationResults != null ) {" );
			instanceSourceCodeContext.IncreaseTab();
			// Iterates the registration's own ValidationResults, not the passed list; the passed
			// list serves only as a set of Ids. For example, the registration holds Ids 1, 2 and 3
			// with 1 and 2 overridable, and the list holds Id 2: then 2 becomes Yes, 1 becomes No,
			// and 3 is left untouched.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"foreach ( var validationResult in eventRegistration.ValidationResults ) {" );
			instanceSourceCodeContext.IncreaseTab();
			// The emitted condition uses a YesNoQuestion directly as a bool, so the generated code
			// relies on YesNoQuestion converting to bool. Results that are not overridable keep
			// their current overridden state.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if ( validationResult.IsOverridable ) {" );
			instanceSourceCodeContext.IncreaseTab();
			// Matching is by Id alone, so duplicate Ids in the passed list have the same effect as
			// a single one.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if ( validationResults.Exists( currentValidationResult => currentValidationResult.Id == validationResult.Id ) ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"validationResult.OverriddenByUser = executingUser;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"validationResult.IsOverridden = YesNoQuestion.Yes;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"else {" );
			instanceSourceCodeContext.IncreaseTab();
			// Clearing the user goes through the OverriddenByUser setter, which also sets
			// OverriddenByUserId to null.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"validationResult.OverriddenByUser = null;" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"validationResult.IsOverridden = YesNoQuestion.No;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			// Saves the whole registration list after the loop, including results the loop left
			// unchanged, but only when that list is non-empty.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if ( eventRegistration.ValidationResults != null && eventRegistration.ValidationResults.Count > 0 ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"ValidationResultRepository.UpdateValidationResults( eventRegistration.ValidationResults );" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine();

			// Tracking counterpart of NoTrackingQueryAll, again a direct pass-through to the
			// repository.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public static IQueryable<ValidationResult> QueryAll() {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"return ValidationResultRepository.QueryAll();" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine();

			// Id 0 is treated as "no record" and returns null without a repository call; any other
			// value, negative ones included, goes to ValidationResultRepository.Find.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public static ValidationResult Load( int validationResultId ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if ( validationResultId == 0 ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"return null;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"else {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"return ValidationResultRepository.Find( validationResultId );" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine();

			// The doc comment is emitted into the generated file verbatim, three slashes included.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"/// <summary>" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"///" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"/// Creates a string representation of this Object" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"///" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"/// </summary>" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"/// <returns></returns>" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public override string ToString() {" );
			instanceSourceCodeContext.IncreaseTab();
			// Uses GetType() rather than typeof(ValidationResult), so the serializer is built for
			// the runtime type of the instance.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"return SerializeToXml( this, new XmlSerializer( GetType() ) );" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine();

			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"/// <summary>" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"///" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"/// Serializes Object to an XML string" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"///" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"/// </summary>" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"/// <param name=""entityInstance""></param>" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"/// <param name=""typeSpecificXmlSerializer""></param>" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"/// <returns></returns>" );
			// Serializes any object with the given serializer into an indented XML string without
			// the XML declaration.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"protected string SerializeToXml( object entityInstance, XmlSerializer typeSpecificXmlSerializer ) {" );
			instanceSourceCodeContext.IncreaseTab();

			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"var xmlNameSpaces = new XmlSerializerNamespaces();" );
			// Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding its
			// default xmlns:xsi and xmlns:xsd attributes to the root element.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"xmlNameSpaces.Add(string.Empty, string.Empty);" );
			sourceWriter.WriteLine();
			// Indent gives multi-line output, and OmitXmlDeclaration drops the leading "<?xml
			// ...?>" line, so the result starts directly with the root element.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"var xmlWriterSettings = new XmlWriterSettings {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"Indent = true," );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"OmitXmlDeclaration = true" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"};" );
			sourceWriter.WriteLine();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"var xmlStringWriter = new StringWriter();" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"var xmlWriter = XmlWriter.Create(xmlStringWriter, xmlWriterSettings);" );
			sourceWriter.WriteLine();
			// The serializer writes through xmlWriter into xmlStringWriter; the string returned
			// next is read from xmlStringWriter.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"typeSpecificXmlSerializer.Serialize(xmlWriter, entityInstance, xmlNameSpaces);" );
			sourceWriter.WriteLine();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"return xmlStringWriter.ToString();" );

			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine();

			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"/// <summary>" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"///" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"/// Raises all suppressed validation errors" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"///" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"/// </summary>" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"/// <param name=""validationResults""></param>" );
			// Turns suppressed errors into an exception. If any result is an error, suppressed and
			// not overridden, each of those is flipped to not suppressed and a
			// ValidationResultException carrying the whole list is thrown. A null list, or one
			// with no such result, returns normally.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public static void RaiseErrors( List<ValidationResult> validationResults ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if ( validationResults != null ) {" );
			instanceSourceCodeContext.IncreaseTab();
			// All three properties are lazy getters, so filtering can trigger a YesNoQuestion.Load
			// per property per result the first time it runs. Like Override, the expression uses
			// YesNoQuestion values directly as bool operands.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"var suppressedErrorValidations = validationResults.FindAll( validationResult => validationResult.IsError && validationResult.IsSuppressed && !validationResult.IsOverridden );" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if ( suppressedErrorValidations.Any() ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"foreach ( var errorValidation in suppressedErrorValidations ) {" );
			instanceSourceCodeContext.IncreaseTab();
			// Clearing suppression goes through the IsSuppressed setter, which also rewrites
			// IsSuppressedId, so the changed state can be persisted later.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"errorValidation.IsSuppressed = YesNoQuestion.No;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			// The exception receives the full validationResults list, not just the unsuppressed
			// subset, so handlers see every result, including warnings and overridden ones.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"throw new ValidationResultException( ""Validation Error Raised"", validationResults );" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine();
			
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"/// <summary>" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"///" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"/// Determines if there is a validation result that is marked as an error and is not overridden" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"///" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"/// </summary>" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"/// <param name=""validationResults""></param>" );
			// Returns true when at least one result is an error that has not been overridden;
			// suppression is ignored here, unlike in RaiseErrors. A null or empty list gives
			// false.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"public static bool ContainsError( List<ValidationResult> validationResults ) {" );
			instanceSourceCodeContext.IncreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"if ( validationResults != null ) {" );
			instanceSourceCodeContext.IncreaseTab();
			// Exists stops at the first match, so the lazy getters run only up to the first
			// qualifying result.
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"return validationResults.Exists( validationResult => validationResult.IsError && !validationResult.IsOverridden );" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"return false;" );
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );

			// Closes the generated class; the DecreaseTab brings the brace back to the class
			// header's level.
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + @"}" );
			

			// Closes the namespace, returning the copy to its starting indentation so the final
			// brace lines up with the namespace line.
			instanceSourceCodeContext.DecreaseTab();
			sourceWriter.WriteLine( string.Empty.PadLeft( instanceSourceCodeContext.CurrentIndentationAmount ) + "}" );

			// Returns the accumulated text. The StringWriter has held every line since the start,
			// so nothing else needs flushing before ToString.
			return sourceWriter.ToString();
		}
	}
}
