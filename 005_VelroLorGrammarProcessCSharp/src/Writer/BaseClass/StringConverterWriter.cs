/*
 * Generates the C# source of a static `StringConverter` extension class for one project and writes
 * it to that project's `Utility` folder under the output path. `OutputClass` builds the target
 * path, gets the text from `GenerateSource` and passes both to `FileWriter.Write`.
 * `GenerateSource` appends lines to an in-memory `StringWriter`, prefixing each with spaces equal
 * to the current indentation of a copied context. Each `IncreaseTab` is balanced by a later
 * `DecreaseTab`, so every closing brace lands at the same depth as the line that opened it. The
 * emitted class offers one `ConvertToString` overload per supported value type; the decimal-based
 * ones format with the invariant culture, and the wrapper and nullable ones return null when there
 * is no value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass
{
    /// <summary>
    /// Has no state: both members are static, and everything they need comes from the
    /// `SourceCodeContext` passed in.
    /// </summary>
    public class StringConverterWriter
    {
        /// <summary>
        /// Entry point for this generator; the file name is fixed, so each project gets exactly one
        /// `StringConverter.cs` at a path derived only from `OutputPath` and `ProjectName`.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext )
        {
            // The separators are literal backslashes. With `OutputPath` "C:\out" and `ProjectName`
            // "Shop", the result is "C:\out\Library\Shop\Utility\StringConverter.cs".
            var fileName   = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\Utility\\StringConverter.cs";
            // The whole source text is built in memory first, so the writer receives it as one
            // string.
            var sourceCode = GenerateSource( sourceCodeContext );

            FileWriter.Write( fileName, sourceCode );
        }

        /// <summary>
        /// Builds the full generated file as a string. The text is a fixed template, and only the
        /// project name and the starting indentation of the context vary it.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            // A `StringWriter` collects the lines; its `ToString` at the end returns everything
            // written so far, with the platform newline after each `WriteLine`.
            var inMemoryCache = new StringWriter();

            // All `IncreaseTab` and `DecreaseTab` calls below act on the object returned by
            // `CreateCopy`, not on the context that was passed in.
            var context = sourceCodeContext.CreateCopy();

            // `"".PadLeft(n)` yields n spaces, so a `CurrentIndentationAmount` of 4 puts four
            // spaces before "using System;". The using block and the namespace line share the
            // starting indentation.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}using System;" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}using System.Globalization;" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}using System.Linq;" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}using System.Xml.Linq;" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}using VelroLor.Core.Utility;" );
            // This is the only using directive built from the project name. It matches the
            // namespace pattern `ProjectName.Utility` used for the class, with `Model` in place of
            // `Utility`.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}using {context.Project.ProjectName}.Model;" );
            inMemoryCache.WriteLine();
            // Inside an interpolated string, `{{` and `}}` produce one literal brace each. This
            // line therefore emits "namespace Shop.Utility {" for a project named "Shop".
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}namespace {context.Project.ProjectName}.Utility {{" );
            // Indents everything inside the namespace. The matching `DecreaseTab` comes just
            // before the final closing brace at the end of the method.
            context.IncreaseTab();

            // The class is emitted as `static` because every method below uses `this` on its first
            // parameter, and C# allows extension methods only in non-generic static classes.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}public static class StringConverter {{" );
            context.IncreaseTab();

            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// <summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///  Returns the string value" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// </summary>" );
            // The string overload returns its argument unchanged, null included, so callers can
            // use `ConvertToString` on strings the same way as on the other types.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}public static string ConvertToString( this string value ) {{" );
            // Every method body below follows this shape: raise the indent for the body, lower it
            // before the closing brace so the brace lines up with the signature.
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return value;" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();

            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// <summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///  Converts an int to a string" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// </summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}public static string ConvertToString( this int value ) {{" );
            context.IncreaseTab();
            // No format provider is passed here, unlike the decimal overloads, so the generated
            // int conversion uses the culture of the running thread.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return Convert.ToString( value );" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();

            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// <summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///  Converts an decimal to a string" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// </summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}public static string ConvertToString( this Decimal value ) {{" );
            context.IncreaseTab();
            // With the invariant culture, 1234.5m becomes "1234.5" on every machine; some cultures
            // would otherwise produce "1234,5".
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return Convert.ToString( value, CultureInfo.InvariantCulture );" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();

            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// <summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///  Converts an date time to a string" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// </summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}public static string ConvertToString( this DateTime value ) {{" );
            context.IncreaseTab();
            // `Format` is not a member of `DateTime`, so this call compiles only if an extension
            // with that name is in scope through the generated using directives.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return value.Format( \"o\" );" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();

            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// <summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///  Converts a Currency to a string" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// </summary>" );
            // `Currency` is a reference type here, since the body compares it with null.
            // `NullableCurrency` gets a separate overload below.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}public static string ConvertToString( this Currency value ) {{" );
            context.IncreaseTab();
            // A null `Currency` returns null before `RoundedDecimal` is read, so a null argument
            // does not dereference the value.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}if ( value == null ) {{" );
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return null;" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();
            // Uses `RoundedDecimal` rather than a raw amount, so the text shows the rounded value,
            // formatted invariantly.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return Convert.ToString( value.RoundedDecimal, CultureInfo.InvariantCulture );" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();

            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// <summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///  Converts an nullable Currency to a string" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// </summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}public static string ConvertToString( this NullableCurrency value ) {{" );
            context.IncreaseTab();
            // The `||` short-circuits: `RawDecimal` is read only after `value` is known to be
            // non-null. Either a missing wrapper or a missing inner value gives null.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}if ( value == null || value.RawDecimal == null ) {{" );
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return null;" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();
            // The null test looks at `RawDecimal`, but the returned text comes from
            // `RoundedDecimal`, matching the `Currency` overload.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return Convert.ToString( value.RoundedDecimal, CultureInfo.InvariantCulture );" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();

            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// <summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///  Converts an nullable Date to a string" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// </summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}public static string ConvertToString( this NullableDate value ) {{" );
            context.IncreaseTab();
            // Same two-level guard as the other wrappers. An absent `NullableDate`, or one whose
            // `RawDate` is null, gives null instead of a formatted date.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}if ( value == null || value.RawDate == null ) {{" );
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return null;" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();
            // Formats the inner `RawDate` with the same `Format("o")` call used for `DateTime`, so
            // both date overloads produce text in the same shape.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return value.RawDate.Format( \"o\" );" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();

            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// <summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///  Converts an nullable Decimal to a string" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// </summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}public static string ConvertToString( this NullableDecimal value ) {{" );
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}if ( value == null || value.RawDecimal == null ) {{" );
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return null;" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();
            // Unlike the currency overloads, this one formats `RawDecimal` directly, with no
            // rounding step, again using the invariant culture.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return Convert.ToString( value.RawDecimal, CultureInfo.InvariantCulture );" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();

            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// <summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///  Converts an nullable Integer to a string" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// </summary>" );
            // This overload names its parameter `nullableInteger` rather than `value`. The name
            // appears in the generated body, so the two emitted lines must match.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}public static string ConvertToString( this NullableInteger nullableInteger ) {{" );
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}if ( nullableInteger == null || nullableInteger.RawInteger == null ) {{" );
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return null;" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();
            // Passes `RawInteger` to `Convert.ToString` without a culture, the same as the plain
            // int overload.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return Convert.ToString( nullableInteger.RawInteger );" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();

            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// <summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///  Converts a bool to a string" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// </summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}public static string ConvertToString( this bool boolValue ) {{" );
            context.IncreaseTab();
            // `Convert.ToString(bool)` returns "True" or "False", with a capital first letter.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return Convert.ToString( boolValue );" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();

            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// <summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// " );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///   Converts an decimal? to a string" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// " );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// </summary>" );
            // Nullable value types get their own overloads. A `decimal?` argument would not bind
            // to the `Decimal` overload, because `decimal?` has no implicit conversion to
            // `decimal`.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}public static string ConvertToString( this decimal? value ) {{" );
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}if ( value == null ) {{" );
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return null;" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();
            // Once null has been ruled out, the `decimal?` binds to the `Convert.ToString(object,
            // IFormatProvider)` overload. That overload formats the boxed decimal with the
            // invariant culture, so the output matches the non-nullable overload.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return Convert.ToString( value, CultureInfo.InvariantCulture );" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();


            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// <summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// " );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///   Converts an int? to a string" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// " );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// </summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}public static string ConvertToString( this int? value ) {{" );
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}if ( value == null ) {{" );
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return null;" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();
            // Same null guard as above. A non-null `int?` is formatted without a provider, like
            // the plain int overload.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return Convert.ToString( value );" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();


            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// <summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// " );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///   Converts an date time to a string" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// " );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// </summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}public static string ConvertToString( this DateTime? value ) {{" );
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}if ( value == null ) {{" );
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return null;" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();
            // Reached only when `value` holds a date, because the null case has already returned.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return value.Format( \"o\" );" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();

            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// <summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///  Returns an empty string" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// </summary>" );
            // Converts the entity to text with `Convert.ToString`, which calls the entity's
            // `ToString`. That text is parsed as XML, so it must be well-formed; otherwise
            // `XDocument.Parse` throws. After filtering, the re-serialized document is returned.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}public static string ConvertToString( this BaseEntity baseEntity ) {{" );
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}var outputXml = XDocument.Parse( Convert.ToString( baseEntity ) );" );
            // The emitted null check on `Root` means filtering is skipped if the parsed document
            // has no root element.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}if ( outputXml.Root != null ) {{" );
            context.IncreaseTab();
            // This line writes a `//` comment into the generated file. It is output text, not a
            // comment on this generator.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}// Remove system information" );
            // `DescendantNodes` walks every depth below the root, so system elements in nested
            // child entities are removed too; the root itself is never tested. The `ToList` call
            // gathers the matches before any `Remove`, so the tree is not changed while it is
            // being enumerated. For example, `<Order><Id>5</Id><Name>A</Name></Order>` becomes
            // `<Order><Name>A</Name></Order>`.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}foreach ( var systemElement in outputXml.Root.DescendantNodes().OfType<XElement>().Where( IsSystemElement ).ToList() ) {{" );
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}systemElement.Remove();" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();

            // Serializes the filtered document back to text; `XDocument.ToString` leaves out any
            // XML declaration.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return Convert.ToString( outputXml );" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();

            // A private helper, used as a method group by the `Where` filter above. Each
            // comparison turns the string into an `XName`, so only elements with no namespace and
            // these exact, case-sensitive names match.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}private static bool IsSystemElement( XElement element ) {{" );
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return element.Name == \"ObjectId\" ||" );
            // Two levels of indentation are added: one for the method body and one extra so the
            // continued `||` lines sit deeper than the `return`. Both are removed before the
            // closing brace.
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}element.Name == \"InMemoryState\" ||" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}element.Name == \"EventRegistrationId\" ||" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}element.Name == \"Id\";" );
            context.DecreaseTab();
            // This second `DecreaseTab` undoes the continuation indent. Without it, every
            // following member would be emitted one level too deep.
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();

            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// <summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///  Converts an Enumeration Entity to a string" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// </summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}public static string ConvertToString( this EnumerationEntity enumerationEntity ) {{" );
            context.IncreaseTab();
            // `Convert.ToString(object)` calls the entity's `ToString`, and returns an empty
            // string rather than null when the entity is null.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return Convert.ToString( enumerationEntity );" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();

            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// <summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// Converts an Enumeration Entity to a string using the given property" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// </summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}public static string ConvertToString( this EnumerationEntity enumerationEntity, string displayProperty ) {{" );
            context.IncreaseTab();
            // Hands the entity and the property name to the static `EnumerationEntity.GetDisplay`;
            // the chosen text comes entirely from that call.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return EnumerationEntity.GetDisplay( enumerationEntity, displayProperty );" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();

            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// <summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///  Converts a SecuredText to a string" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}///" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}/// </summary>" );
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}public static string ConvertToString( this SecuredText securedText ) {{" );
            context.IncreaseTab();
            // A missing wrapper, or a wrapper with no encrypted value, gives null.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}if ( securedText == null || securedText.EncryptedTextValue == null ) {{" );
            context.IncreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return null;" );
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );
            inMemoryCache.WriteLine();
            // Returns the `EncryptedTextValue` property as stored; no decryption happens in this
            // method.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}return securedText.EncryptedTextValue;" );
            context.DecreaseTab();
            // The last member has no trailing blank line, so the class's closing brace follows it
            // directly.
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );

            // Undoes the class-level indent from after the class declaration, so this brace closes
            // `StringConverter` at the class's own depth.
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );

            // Undoes the namespace indent, returning to the starting amount, so the final brace
            // aligns with the namespace line and the using directives.
            context.DecreaseTab();
            inMemoryCache.WriteLine( $"{"".PadLeft( context.CurrentIndentationAmount )}}}" );

            // Returns the whole generated file. The copied context is left at its starting
            // indentation because every raise was matched by a lower.
            return inMemoryCache.ToString();
        }
    }
}
