/*
 * Writes one fixed C# source file that declares a UiParameter class. The class holds a name, a
 * string value and an optional list of child parameters, plus static helpers that look up an entry
 * by name in a list and turn its value into a typed result. OutputClass builds the target path
 * from the context and passes the text from GenerateSource to FileWriter.Write. GenerateSource
 * appends every line, in order, to one StringWriter and prefixes each line with spaces taken from
 * the current indentation of the context copy. Apart from the project name and the starting
 * indentation, the emitted text is the same for every context.
 */
using System.IO;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass {

    /// <summary>
    /// Static-only writer that keeps no state between calls. Each call to OutputClass rebuilds the
    /// whole UiParameter source from the context and writes it out, so calling it twice for the
    /// same context rewrites the same path with the same text.
    /// </summary>
    public class UiParameterWriter {

        /// <summary>
        /// Entry point. It computes the destination path, asks GenerateSource for the complete text
        /// and then writes that text in a single FileWriter.Write call. Nothing is written until
        /// the full source string exists.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            // Joins the path parts with literal backslashes instead of Path.Combine. For example,
            // OutputPath "C:\out" and ProjectName "Shop" give
            // "C:\out\Library\Shop\Model\UiParameter.cs". A trailing backslash on OutputPath would
            // produce a doubled separator, because the string is concatenated as it stands.
            var desiredFilePath = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\Model\\UiParameter.cs";
            // Generation is kept apart from file output, so GenerateSource returns the text
            // without touching the file system and OutputClass alone decides where that text goes.
            var generatedSource = GenerateSource( sourceCodeContext );
            FileWriter.Write( desiredFilePath, generatedSource );
        }

        /// <summary>
        /// Builds the emitted file line by line. Each line is written at the indentation level the
        /// context copy holds at that moment. Every IncreaseTab that opens a block has a matching
        /// DecreaseTab just before the line holding that block's closing brace. Moving a WriteLine
        /// across one of these calls shifts the indentation of the emitted line but not its
        /// meaning.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            var stringWriter = new StringWriter();

            // All IncreaseTab and DecreaseTab calls below are made on the object returned by
            // CreateCopy, not on the sourceCodeContext that was passed in. The indentation steps
            // taken while building this file therefore act on that returned object.
            var tabbedSourceCodeContext = sourceCodeContext.CreateCopy();

            // "".PadLeft(n) yields a string of n spaces, which is the prefix used on nearly every
            // emitted line. The using directives are written at the starting indentation, before
            // any IncreaseTab call has run.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "using System;" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "using System.Linq;" );
            stringWriter.WriteLine();

            // The emitted class depends on these two namespaces for the types its helpers return
            // or take, such as SecuredText, NullableInteger, NullableDecimal, Currency,
            // NullableCurrency, NullableDate and the file type, and for the date conversion helper
            // it calls.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Model;" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
            stringWriter.WriteLine();

            // This line uses the WriteLine(format, arg) overload, so {0} is replaced by the
            // project name. For ProjectName "Shop" the output is "using Shop.Model;". Most other
            // lines use the single-string overload, where braces are copied literally. Adding a
            // format argument to any of them would require doubling every brace in its text.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "using {0}.Model;", tabbedSourceCodeContext.Project.ProjectName );

            stringWriter.WriteLine();
            // The doubled brace "{{" is the format escape for one literal "{". For ProjectName
            // "Shop" the output is "namespace Shop.UiModel {". The namespace ends in UiModel,
            // while the file path ends in the Model folder. The two are set separately, and a
            // change to one does not change the other.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.UiModel {{", tabbedSourceCodeContext.Project.ProjectName );
            // First indentation step. Everything up to the namespace's closing brace at the end is
            // written one step deeper than the using directives.
            tabbedSourceCodeContext.IncreaseTab();

            // The emitted XML doc comments are plain text inside string literals. Editing their
            // wording changes only the documentation of the written class, not how it behaves.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Class housing the logic for UiParameter" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The class opens at namespace depth. The following IncreaseTab puts the properties
            // and methods one step deeper, and that step is undone just before the class's closing
            // brace near the end.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public class UiParameter {" );
            tabbedSourceCodeContext.IncreaseTab();

            // Emits the three auto-properties. Name is the lookup key for every static helper,
            // Value holds the textual value that the typed getters convert, and UiParameters holds
            // children. The getters read those children for lists, currency codes and file
            // content.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public string Name { get; set; }" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public string Value { get; set; }" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public List<UiParameter> UiParameters { get; set; }" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Default Parameterless Constructor" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The parameterless constructor leaves Name, Value and UiParameters all null. Code
            // reading UiParameters must therefore handle null, which the helpers below do with
            // explicit null checks before calling Any.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public UiParameter() {}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Parameterized constructor" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"name\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"value\"></param>" );
            // The name-and-value constructor sets only Name and Value, so the UiParameters of such
            // an entry stays null. GetStrings treats that the same as having no children.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public UiParameter( string name, string value ) {" );
            // Indents the two assignment lines one step inside the constructor body. The
            // DecreaseTab that follows them returns to member depth before the closing brace.
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "Name = name;" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "Value = value;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Parameterized constructor" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"name\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            // The name-and-children constructor never sets Value, so Value stays null for such an
            // entry. For example, GetInteger on it converts null and gets 0, and
            // GetNullableInteger returns an empty NullableInteger.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public UiParameter( string name, List<UiParameter> uiParameters ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "Name = name;" );
            // When a null list is passed, UiParameters stays null instead of becoming an empty
            // list. With a non-null but empty list, it becomes an empty list.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( uiParameters != null ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            // The constructor builds a new list instead of keeping the caller's list, and fills it
            // through SetParameter. This keeps the children unique by name: with input [X:"1",
            // X:"2"], the result has one entry X holding "2".
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "UiParameters = new List<UiParameter>();" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "foreach ( var uiParameter in uiParameters ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            // SetParameter adds the first occurrence of a name by reference and later overwrites
            // its Value. In the [X:"1", X:"2"] case, the X object from the caller's list is the
            // one kept, and that object's Value becomes "2".
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "SetParameter( UiParameters, uiParameter );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Updates the value of a UiParameter" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameter\"></param>" );
            // Upsert by name that operates directly on the list passed in. It matches on Name
            // only, and a null list throws a NullReferenceException at the FirstOrDefault call.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static void SetParameter( List<UiParameter> uiParameters, UiParameter uiParameter ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            // Name comparison uses string ==, which is ordinal and case-sensitive. So "code" and
            // "Code" are different keys. Two null names match each other.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "var uiParameterToSet = uiParameters.FirstOrDefault( uiParameterLookup => uiParameterLookup.Name == uiParameter.Name );" );
            // When a match exists, only Value is copied. The matched entry keeps its own Name and
            // UiParameters, and the incoming object is not added, so the list count stays the
            // same.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( uiParameterToSet != null ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "uiParameterToSet.Value = uiParameter.Value;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tabbedSourceCodeContext.IncreaseTab();
            // With no match, the incoming object itself is appended. For example, list [A:"1"]
            // plus B:"3" gives [A:"1", B:"3"], where the second element is the same instance as
            // the argument.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "uiParameters.Add( uiParameter );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve string from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Short overload. It passes null as the fallback, so a missing name returns null. A
            // present entry whose Value is null also returns null, so callers cannot tell these
            // two cases apart.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static string GetString( List<UiParameter> uiParameters, string parameterName ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return GetString( uiParameters, parameterName, null );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve string from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"inputValue\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Every typed getter follows the same pattern: check with Exists, fetch with Single,
            // convert, and otherwise return the caller's fallback. For example, [A:"x"] with name
            // "A" returns "x", and with name "B" and fallback "d" returns "d".
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static string GetString( List<UiParameter> uiParameters, string parameterName, string inputValue ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "string parameterValue;" );
            // List<T>.Exists scans the list once, and Single then scans it again. A null
            // uiParameters list throws a NullReferenceException here, before any fallback is
            // considered.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( uiParameters.Exists( uiParameter => uiParameter.Name == parameterName ) ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            // Single throws an InvalidOperationException when two entries share the name. Lists
            // built through the list constructor or SetParameter keep names unique, but lists
            // filled by calling Add directly may not.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = uiParameters.Single( uiParameter => uiParameter.Name == parameterName ).Value;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = inputValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return parameterValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve string from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Short overload for list values. It passes null as the fallback, so a missing name
            // yields null rather than an empty list.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static List<string> GetStrings( List<UiParameter> uiParameters, string parameterName ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return GetStrings( uiParameters, parameterName, null );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve string from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"inputValues\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Reads a list-valued parameter from its children rather than from its own Value. Each
            // child contributes its Value in list order. Child names are ignored here.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static List<string> GetStrings( List<UiParameter> uiParameters, string parameterName, List<string> inputValues ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            // This variable starts as null, and no branch below changes it when the entry is found
            // but has no children. In that case the method returns null even when a non-null
            // inputValues was given.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "List<string> parameterValues = null;" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( uiParameters.Exists( uiParameter => uiParameter.Name == parameterName ) ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "var listParameter = uiParameters.Single( uiParameter => uiParameter.Name == parameterName );" );
            // The null check must run before Any, because calling Any on a null list throws. For
            // example, entry L with children [a:"1", b:"2"] yields ["1", "2"], and entry L with an
            // empty child list yields null.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( listParameter.UiParameters != null && listParameter.UiParameters.Any() ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValues = listParameter.UiParameters.Select( uiParameter => uiParameter.Value ).ToList();" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tabbedSourceCodeContext.IncreaseTab();
            // The fallback list is returned by reference, not copied, so later changes to the
            // result also change the caller's list.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValues = inputValues;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return parameterValues;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve SecuredText from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Short overload. It passes null as the fallback, so a missing name returns null while
            // a present name always returns a SecuredText instance.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static SecuredText GetSecuredText( List<UiParameter> uiParameters, string parameterName ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return GetSecuredText( uiParameters, parameterName, null );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve SecuredText from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"inputValue\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Wraps the stored text in a SecuredText. The constructor used depends on whether the
            // text is empty, and the caller's fallback is used only when the name is absent.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static SecuredText GetSecuredText( List<UiParameter> uiParameters, string parameterName, SecuredText inputValue ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "SecuredText parameterValue = null;" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if( uiParameters.Exists( uiParameter => uiParameter.Name == parameterName ) ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "var stringValue = uiParameters.Single( uiParameter => uiParameter.Name == parameterName ).Value;" );
            // Both null and "" count as empty here. This differs from the nullable numeric
            // getters, which test only for null and pass "" on to Convert, where it fails.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if( !string.IsNullOrEmpty( stringValue ) ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = new SecuredText( stringValue );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tabbedSourceCodeContext.IncreaseTab();
            // A present but empty value yields a new SecuredText built with its parameterless
            // constructor, not null. This distinguishes "present but empty" from "absent" when the
            // fallback is null.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = new SecuredText();" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = inputValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return parameterValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve int from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Short overload with fallback 0. A missing name and a present name with a null Value
            // both return 0, because Convert.ToInt32 of a null string returns 0.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static int GetInteger( List<UiParameter> uiParameters, string parameterName ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return GetInteger( uiParameters, parameterName, 0 );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve int from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"inputValue\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Converts the stored text with Convert.ToInt32(string), which parses using the
            // current culture. For example, "42" gives 42 and null gives 0. Text like "4.2" or
            // "abc" throws a FormatException, and values beyond the int range throw an
            // OverflowException.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static int GetInteger( List<UiParameter> uiParameters, string parameterName, int inputValue ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "int parameterValue;" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( uiParameters.Exists( uiParameter => uiParameter.Name == parameterName ) ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            // Any exception from Single or from the conversion propagates to the caller. The
            // fallback only covers a name that is missing from the list, not a value that cannot
            // be converted.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = Convert.ToInt32( uiParameters.Single( uiParameter => uiParameter.Name == parameterName ).Value );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = inputValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return parameterValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve NullableInteger from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Short overload with a null fallback. So a missing name returns null, while a present
            // name with a null Value returns an empty NullableInteger instance.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static NullableInteger GetNullableInteger( List<UiParameter> uiParameters, string parameterName ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return GetNullableInteger( uiParameters, parameterName, null );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve NullableInteger from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"inputValue\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // The result comes from three branches: missing name gives the fallback, present null
            // Value gives new NullableInteger(), and other text gives the parsed int. Assigning an
            // int to the NullableInteger variable depends on an implicit conversion from int to
            // that type.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static NullableInteger GetNullableInteger( List<UiParameter> uiParameters, string parameterName, NullableInteger inputValue ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "NullableInteger parameterValue;" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( uiParameters.Exists( uiParameter => uiParameter.Name == parameterName ) ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "var value = uiParameters.Single( uiParameter => uiParameter.Name == parameterName ).Value;" );
            // Only null is treated as empty here. An empty string reaches Convert.ToInt32 and
            // throws a FormatException, so blank input has to be stored as null to come back as an
            // empty NullableInteger.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( value != null ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = Convert.ToInt32( value );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tabbedSourceCodeContext.IncreaseTab();
            // The parameterless constructor is the representation used for a value that is present
            // but null. It is a new object on every call.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = new NullableInteger();" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = inputValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return parameterValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve decimal from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Short overload with fallback 0M. As with GetInteger, a missing name and a null Value
            // both come back as zero, because Convert.ToDecimal of a null string returns 0.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static decimal GetDecimal( List<UiParameter> uiParameters, string parameterName ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return GetDecimal( uiParameters, parameterName, 0M );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve decimal from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"inputValue\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Parses with Convert.ToDecimal(string), which uses the current culture's number
            // format. So "1.5" parses as one and a half only where "." is the decimal separator,
            // and malformed text throws a FormatException.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static decimal GetDecimal( List<UiParameter> uiParameters, string parameterName, decimal inputValue ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "decimal parameterValue;" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( uiParameters.Exists( uiParameter => uiParameter.Name == parameterName ) ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = Convert.ToDecimal( uiParameters.Single( uiParameter => uiParameter.Name == parameterName ).Value );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = inputValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return parameterValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve NullableDecimal from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Short overload with a null fallback. A missing name returns null, while a present
            // null Value returns a new NullableDecimal.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static NullableDecimal GetNullableDecimal( List<UiParameter> uiParameters, string parameterName ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return GetNullableDecimal( uiParameters, parameterName, null );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve NullableDecimal from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"inputValue\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Same three-way result as GetNullableInteger. The null test is written with == and
            // the branches are swapped, so an empty string still reaches Convert.ToDecimal and
            // throws. The decimal result is assigned through an implicit conversion to
            // NullableDecimal.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static NullableDecimal GetNullableDecimal( List<UiParameter> uiParameters, string parameterName, NullableDecimal inputValue ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "NullableDecimal parameterValue;" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( uiParameters.Exists( uiParameter => uiParameter.Name == parameterName ) ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "var value = uiParameters.Single( uiParameter => uiParameter.Name == parameterName ).Value;" );
            // Testing for null first means Convert.ToDecimal runs only for non-null text. For
            // example, null gives new NullableDecimal() and "2.50" gives 2.50 under a culture that
            // uses "." for decimals.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( value == null ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = new NullableDecimal();" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = Convert.ToDecimal( value );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = inputValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return parameterValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve Currency from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Short overload with fallback 0M. The fallback parameter has type Currency, so this
            // call depends on an implicit conversion from decimal to Currency. A missing name
            // therefore yields a zero amount with no Code set.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static Currency GetCurrency( List<UiParameter> uiParameters, string parameterName ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return GetCurrency( uiParameters, parameterName, 0M );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve Currency from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"inputValue\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Combines two sources: the amount comes from the entry's own Value, and the currency
            // code comes from a child named "Code". A null Value converts to an amount of 0.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static Currency GetCurrency( List<UiParameter> uiParameters, string parameterName, Currency inputValue ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "Currency parameterValue;" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( uiParameters.Exists( uiParameter => uiParameter.Name == parameterName ) ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "var currencyParameter = uiParameters.Single( uiParameter => uiParameter.Name == parameterName );" );
            // The amount is assigned before Code is set. The assignment replaces parameterValue
            // with the converted object, so setting Code first would apply it to an object that
            // this line then discards.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = Convert.ToDecimal( currencyParameter.Value );" );
            // Code is read only when children exist. Once there is at least one child, exactly one
            // child named "Code" must exist, otherwise Single throws. For example, children
            // [Code:"EUR"] set Code to "EUR", and children [Rate:"1"] throw.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( currencyParameter.UiParameters != null && currencyParameter.UiParameters.Any() ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue.Code = currencyParameter.UiParameters.Single( uiParameter => uiParameter.Name == \"Code\" ).Value;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = inputValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return parameterValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve NullableCurrency from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Short overload whose fallback is a new NullableCurrency built on each call. A
            // missing name and a null Value therefore both produce an empty instance, never null.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static NullableCurrency GetNullableCurrency( List<UiParameter> uiParameters, string parameterName ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return GetNullableCurrency( uiParameters, parameterName, new NullableCurrency() );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve NullableCurrency from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"inputValue\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // The nullable variant of GetCurrency. A null Value short-circuits to an empty
            // NullableCurrency before any child is examined. The decimal amount reaches
            // NullableCurrency through an implicit conversion.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static NullableCurrency GetNullableCurrency( List<UiParameter> uiParameters, string parameterName, NullableCurrency inputValue ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "NullableCurrency parameterValue;" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( uiParameters.Exists( uiParameter => uiParameter.Name == parameterName ) ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "var nullableCurrencyParameter = uiParameters.Single( uiParameter => uiParameter.Name == parameterName );" );
            // Only null counts as absent. An empty string goes on to Convert.ToDecimal and throws
            // a FormatException.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( nullableCurrencyParameter.Value != null ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = Convert.ToDecimal( nullableCurrencyParameter.Value );" );
            // Reached only for a non-null Value. The same "Code" child rule applies as in
            // GetCurrency: with children present, exactly one must be named "Code".
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( nullableCurrencyParameter.UiParameters != null && nullableCurrencyParameter.UiParameters.Any() ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue.Code = nullableCurrencyParameter.UiParameters.Single( uiParameter => uiParameter.Name == \"Code\" ).Value;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tabbedSourceCodeContext.IncreaseTab();
            // A null Value yields an empty NullableCurrency even when a Code child exists, because
            // the children are never read on this path.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = new NullableCurrency();" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = inputValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return parameterValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve DateTime from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Short overload with fallback DateTime.MinValue. Callers can compare the result
            // against DateTime.MinValue to detect a missing name.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static DateTime GetDate( List<UiParameter> uiParameters, string parameterName ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return GetDate( uiParameters, parameterName, DateTime.MinValue );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve DateTime from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"inputValue\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Converts the stored text with ALDENORDateUtility.JsonTimeToDateTime, the same helper
            // GetNullableDate uses. The caller's fallback applies only when the name is absent.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static DateTime GetDate( List<UiParameter> uiParameters, string parameterName, DateTime inputValue ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "DateTime parameterValue;" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( uiParameters.Exists( uiParameter => uiParameter.Name == parameterName ) ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            // GetValueOrDefault is applied to the helper's result, so a result with no value
            // becomes a default value instead of a null. A failed conversion is then
            // indistinguishable from that default.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = ALDENORDateUtility.JsonTimeToDateTime( uiParameters.Single( uiParameter => uiParameter.Name == parameterName ).Value ).GetValueOrDefault();" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = inputValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return parameterValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieve NullableDate from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Short overload with a null fallback. A missing name returns null, while a present
            // name always returns a NullableDate instance.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static NullableDate GetNullableDate( List<UiParameter> uiParameters, string parameterName ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return GetNullableDate( uiParameters, parameterName, null );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///  Retrieve NullableDate from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"inputValue\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Unlike the other nullable getters, this one pre-assigns an empty instance and leaves
            // it in place when the stored Value is null, so no explicit else branch is needed for
            // that case.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static NullableDate GetNullableDate( List<UiParameter> uiParameters, string parameterName, NullableDate inputValue ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            // This initial empty NullableDate is the result when the name exists but its Value is
            // null. The absent branch overwrites it with the caller's fallback.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "var parameterValue = new NullableDate();" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( uiParameters.Exists( uiParameter => uiParameter.Name == parameterName ) ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "var value = uiParameters.Single( uiParameter => uiParameter.Name == parameterName ).Value;" );
            // Only null skips conversion. Any other text, including "", is passed to
            // JsonTimeToDateTime, and the outcome for such text depends on that helper.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( value != null ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "var jsonConvertedDate = ALDENORDateUtility.JsonTimeToDateTime( value );" );
            // Emits a bare blank line inside the method body. The single-string WriteLine calls
            // above it are the ones that carry the indentation prefix.
            stringWriter.WriteLine();
            // The converted date is unwrapped with GetValueOrDefault before being wrapped in
            // NullableDate, so an empty conversion result is stored as a concrete default date
            // rather than left empty.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = new NullableDate( jsonConvertedDate.GetValueOrDefault() );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = inputValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return parameterValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///  Retrieve ALDENOR File from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Short overload whose fallback is a new empty file object built on each call, so a
            // missing name never returns null.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static ALDENORFile GetALDENORFile( List<UiParameter> uiParameters, string parameterName ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return GetALDENORFile( uiParameters, parameterName, new ALDENORFile() );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///  Retrieve ALDENOR File from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"inputValue\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Builds a file object from a parameter's children. The parameter's own Value is never
            // read, and only the child named "Base64Content" is used.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static ALDENORFile GetALDENORFile( List<UiParameter> uiParameters, string parameterName, ALDENORFile inputValue ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "ALDENORFile parameterValue;" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( uiParameters.Exists( uiParameter => uiParameter.Name == parameterName ) ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "var aldeNorFileParameter = uiParameters.Single( uiParameter => uiParameter.Name == parameterName );" );
            // A found entry always yields a fresh object. With no children, that object is
            // returned with Base64Content left as its constructor set it.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = new ALDENORFile();" );
            // With children present, exactly one must be named "Base64Content" or Single throws.
            // For example, children [Base64Content:"QUJD"] copy that text unchanged, with no
            // decoding done here.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( aldeNorFileParameter.UiParameters != null && aldeNorFileParameter.UiParameters.Any() ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue.Base64Content = aldeNorFileParameter.UiParameters.Single( uiParameter => uiParameter.Name == \"Base64Content\" ).Value;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "parameterValue = inputValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return parameterValue;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///  Retrieve uiParameters from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Short overload whose fallback is a new empty list, so a missing name returns an
            // empty list. A present entry whose UiParameters is null still returns null.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static List<UiParameter> GetUiParameters( List<UiParameter> uiParameters, string parameterName ){" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return GetUiParameters( uiParameters, parameterName, new List<UiParameter>() );" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///  Retrieve uiParameters from uiParameters" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameterName\"></param>" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"inputUiParameters\">" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
            // Returns a named entry's child list, typically for nested structures where the result
            // is passed back into these same getters.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "public static List<UiParameter> GetUiParameters( List<UiParameter> uiParameters, string parameterName, List<UiParameter> inputUiParameters ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "List<UiParameter> returnUiParameters;" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "if ( uiParameters.Exists( uiParameter => uiParameter.Name == parameterName ) ) {" );
            tabbedSourceCodeContext.IncreaseTab();
            // Returns the entry's own UiParameters reference, not a copy. Adding to or removing
            // from the result changes the children held by the entry inside uiParameters.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "returnUiParameters = uiParameters.Single( uiParameter => uiParameter.Name == parameterName ).UiParameters;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tabbedSourceCodeContext.IncreaseTab();
            // The fallback list is returned as given, so the short overload's new empty list
            // belongs to that call alone.
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "returnUiParameters = inputUiParameters;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "return returnUiParameters;" );
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            // This DecreaseTab returns to namespace depth for the class's closing brace. It is
            // paired with the IncreaseTab that followed the class declaration.
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
            // This DecreaseTab returns to the starting depth for the namespace's closing brace,
            // matching the first IncreaseTab. After it, the context copy is back at the
            // indentation it had on entry.
            tabbedSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );

            // Returns the accumulated text of the whole file as one string. Nothing is written to
            // disk here; OutputClass passes this string to FileWriter.Write.
            return stringWriter.ToString();
        }
    }
}
