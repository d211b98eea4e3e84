/*
 * Generates the C# source of a Currency model class and saves it under the output folder.
 * OutputClass builds the destination path from the context's output path and project name, gets
 * the text from GenerateSource, and hands both to FileWriter.Write. GenerateSource appends each
 * generated line to a StringWriter, prefixing it with as many spaces as the current indentation of
 * a copy of the context. It raises that indentation after every block it opens and lowers it
 * before the matching close. Only the namespace line and the file path depend on the project; the
 * class body is fixed text.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
    /// <summary>
    /// Has no fields or instance members, so it keeps no state between calls. GenerateSource has no
    /// access modifier and is therefore private, which means callers reach the generator only
    /// through the static OutputClass.
    /// </summary>
    public class CurrencyWriter
    {
        /// <summary>
        /// Both sourceCodeContext and its Project must be non-null, because their members are read
        /// to build the path before any other work is done. GenerateSource runs before
        /// FileWriter.Write, so if generation throws, Write is never called.
        /// </summary>
        public static void OutputClass(SourceCodeContext sourceCodeContext)
        {
            // The path is built with backslash separators. For example, an OutputPath of C:\out
            // and a ProjectName of Shop give C:\out\Library\Shop\Model\Currency.cs. ProjectName is
            // used once here as a folder name and again inside GenerateSource as the namespace
            // prefix, so both always carry the same value.
            var filePath = string.Format("{0}\\Library\\{1}\\Model\\Currency.cs",
                                            sourceCodeContext.OutputPath,
                                            sourceCodeContext.Project.ProjectName);
            // The whole file text is built in memory first, and only the finished string is passed
            // on for writing.
            var source = GenerateSource(sourceCodeContext);
            // The file name Currency.cs matches the single class the generated text declares.
            FileWriter.Write(filePath, source);
        }

        /// <summary>
        /// This builds the whole text of Currency.cs. The file holds one class, Currency, deriving
        /// from CurrencyDecimal in the namespace "&lt;ProjectName&gt;.Model". The generated code
        /// uses RoundedDecimal, Code, SerializeToXml, DeserializeFromXml, RepositoryStatus and the
        /// Nullable* types without qualification. They must therefore be reachable through
        /// CurrencyDecimal or the imported VelroLor.Core namespaces for the output to compile.
        /// </summary>
        static string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            // Collects the generated text. Every WriteLine appends a line ending, so the file has
            // one generated statement or brace per line. The empty WriteLine calls add the blank
            // lines that separate members.
            var output = new StringWriter();

            // All IncreaseTab and DecreaseTab calls below act on this returned context rather than
            // on the sourceCodeContext parameter. The final indentation level therefore depends
            // only on the pairing inside this method.
            var context = sourceCodeContext.CreateCopy();

            // "".PadLeft(n) yields a string of n spaces. If CurrentIndentationAmount is 4, for
            // example, this line is written as four spaces followed by "using System;". The using
            // lines are emitted at the copy's starting indentation, before any IncreaseTab.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "using System;");
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "using System.Collections.Generic;");
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "using System.Xml;");
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "using System.Xml.Serialization;");
            output.WriteLine();
            // These imports follow the System ones after a blank line. They are the only
            // non-System namespaces the generated file opens.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "using VelroLor.Core.Repository;");
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "using VelroLor.Core.Utility;");
            output.WriteLine();

            // Only this WriteLine passes a format argument, so only here does "{{" have to be
            // written for a literal brace. A ProjectName of Shop produces "namespace Shop.Model
            // {". The other lines are written without arguments and their single braces pass
            // through unchanged. Adding an argument to any of them would mean escaping its braces
            // too.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "namespace {0}.Model {{", context.Project.ProjectName);

            // Each IncreaseTab in this method is matched by a DecreaseTab before the brace that
            // closes the same block. That keeps the closing brace of each generated block at the
            // indentation of its opening line.
            context.IncreaseTab();

            // This brace stays open until the class-closing line near the end. Every member
            // emitted in between is nested one level deeper than this line.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public class Currency : CurrencyDecimal {");

            context.IncreaseTab();

            // The new modifier hides the inherited RawDecimal with a public property of the same
            // name. Its getter and setter forward to base.RawDecimal, so reads and writes through
            // Currency or through CurrencyDecimal reach the same stored value.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public new decimal RawDecimal {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "get { return base.RawDecimal; }");
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "set { base.RawDecimal = value; }");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // The parameterless constructor chains to the decimal constructor with 0. A new
            // Currency() therefore starts with an amount of 0 before any object initializer
            // assigns other values.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public Currency() : this( 0 ) {}");

            output.WriteLine();

            // Stores the amount through the hiding RawDecimal property, which passes it on to the
            // base class.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public Currency( decimal amount ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "RawDecimal = amount;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // Regions only group members for editor folding and have no effect on the compiled
            // class. Each #region written here is matched by an #endregion further down.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#region Manual Conversion");

            output.WriteLine();

            // Turns a NullableCurrency into a Currency. A null argument gives a Currency with
            // amount 0 and whatever Code the base class starts with. Otherwise both Code and the
            // amount are copied, and a RawDecimal with no value becomes 0 through
            // GetValueOrDefault.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static Currency Convert( NullableCurrency nullableCurrencyValue ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if ( nullableCurrencyValue == null ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return new Currency();");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // The object initializer runs after the parameterless constructor has set the amount
            // to 0, so the RawDecimal assignment in it replaces that 0.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return new Currency {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "Code = nullableCurrencyValue.Code,");
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "RawDecimal = nullableCurrencyValue.RawDecimal.GetValueOrDefault()");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "};");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#endregion");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#region ICloneable Implementation");

            output.WriteLine();

            // Overrides Clone from the base class. When the RepositoryStatus flag is off, it
            // returns a new Currency carrying the same Code and RawDecimal.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public override object Clone() {");

            context.IncreaseTab();

            // While ChangeAuditInProgress is true, Clone returns the same instance instead of a
            // copy. A caller that changes the result then also changes the original.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if ( RepositoryStatus.ChangeAuditInProgress ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return this;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // Copies RawDecimal rather than RoundedDecimal, so the clone keeps the unrounded
            // stored amount along with the Code.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return new Currency {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "Code = Code,");
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "RawDecimal = RawDecimal");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "};");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#endregion");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#region Implicit Conversion");

            output.WriteLine();

            // Lets a plain decimal be used wherever a Currency is expected, for example assigning
            // 12.5m to a Currency variable. The resulting Currency gets the default Code.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static implicit operator Currency( decimal decimalValue ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return new Currency( decimalValue );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // Takes only the amount from the NullableDecimal, and a missing value becomes 0. The
            // argument itself is dereferenced, so passing a null NullableDecimal throws
            // NullReferenceException.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static implicit operator Currency( NullableDecimal decimalValue ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return new Currency( decimalValue.RawDecimal.GetValueOrDefault() );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // The int is widened to decimal for the constructor call, so 5 becomes 5m.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static implicit operator Currency( int integerValue ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return new Currency( integerValue );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // A NullableInteger whose RawInteger has no value converts to a Currency of 0.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static implicit operator Currency( NullableInteger integerValue ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return new Currency( integerValue.RawInteger.GetValueOrDefault() );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // This implicit conversion keeps only the amount and leaves Code at its default.
            // Convert above, by contrast, also copies Code and maps a null argument to 0 instead
            // of dereferencing it.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static implicit operator Currency( NullableCurrency decimalValue ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return new Currency( decimalValue.RawDecimal.GetValueOrDefault() );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // Converting back to decimal returns RoundedDecimal, not RawDecimal. The decimal
            // obtained this way can therefore differ from the value that was stored.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static implicit operator decimal( Currency currency ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return currency.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#endregion");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#region Equality Support");

            output.WriteLine();

            // The is test is false for null and for any other type, so Equals(object) returns
            // false in those cases without calling the typed overload.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public override bool Equals( object obj ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return obj is Currency && Equals( ( Currency ) obj );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // A null argument gives false. Otherwise two Currency values are equal only when both
            // their rounded amounts and their Codes match.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public bool Equals( Currency comparisonCurrency ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if ( ReferenceEquals( comparisonCurrency, null ) ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return false;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // Comparing RoundedDecimal means two values whose raw amounts differ only below the
            // rounding precision count as equal.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return RoundedDecimal == comparisonCurrency.RoundedDecimal && Code == comparisonCurrency.Code;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // The hash uses only RoundedDecimal. Equal objects always share the rounded amount, so
            // they always get equal hashes; values with different Codes but the same amount
            // collide, which is allowed.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public override int GetHashCode() {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return RoundedDecimal.GetHashCode();");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // A null left operand is handled here, because calling Equals on it would throw. A
            // null right operand reaches Equals(Currency), which returns false for it.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator ==( Currency leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if ( ReferenceEquals( leftOperand, null ) ) {");

            context.IncreaseTab();

            // Two null operands compare equal. A null left and a non-null right compare unequal.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return ReferenceEquals( rightOperand, null );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.Equals( rightOperand );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // Defined through == so that both operators always agree, including for null operands.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator !=( Currency leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return !( leftOperand == rightOperand );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#endregion");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#region Comparison Support");

            output.WriteLine();

            // Every comparison operator in this region looks only at the amounts and ignores Code,
            // unlike ==. Two values with RoundedDecimal 10 and different Codes give true for >=
            // and false for ==. Both operands must be non-null, since their members are read
            // directly.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator >( Currency leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal > rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // The NullableCurrency side is compared through its own RoundedDecimal, so both sides
            // are rounded before comparison.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator >( Currency leftOperand, NullableCurrency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal > rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // RawDecimal is read here without GetValueOrDefault. The same member is read through
            // GetValueOrDefault elsewhere in this output, so it is a nullable value, and C# lifted
            // comparison gives false when it has no value. In that case neither > nor <= holds.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator >( Currency leftOperand, NullableDecimal rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal > rightOperand.RawDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // With a plain decimal the right side is used as given, and only the Currency side is
            // rounded.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator >( Currency leftOperand, decimal rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal > rightOperand;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // RawInteger is compared directly as well. The int is widened to decimal, and a
            // missing value makes the lifted comparison false.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator >( Currency leftOperand, NullableInteger rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal > rightOperand.RawInteger;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // The int is widened to decimal, so a Currency of 2.5 compared with 2 gives true.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator >( Currency leftOperand, int rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal > rightOperand;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // The < overloads cover the same six right-hand types as the > overloads, in the same
            // order.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator <( Currency leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal < rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator <( Currency leftOperand, NullableCurrency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal < rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator <( Currency leftOperand, NullableDecimal rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal < rightOperand.RawDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator <( Currency leftOperand, decimal rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal < rightOperand;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator <( Currency leftOperand, NullableInteger rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal < rightOperand.RawInteger;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator <( Currency leftOperand, int rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal < rightOperand;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // The >= overloads mirror the > set. Each needs its own declaration, because C# does
            // not derive >= from > and ==.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator >=( Currency leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal >= rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator >=( Currency leftOperand, NullableCurrency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal >= rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator >=( Currency leftOperand, NullableDecimal rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal >= rightOperand.RawDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator >=( Currency leftOperand, decimal rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal >= rightOperand;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator >=( Currency leftOperand, NullableInteger rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal >= rightOperand.RawInteger;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator >=( Currency leftOperand, int rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal >= rightOperand;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // The <= overloads complete the comparison set. C# requires < and <=, just like > and
            // >=, to be declared in pairs.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator <=( Currency leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal <= rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator <=( Currency leftOperand, NullableCurrency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal <= rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator <=( Currency leftOperand, NullableDecimal rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal <= rightOperand.RawDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator <=( Currency leftOperand, decimal rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal <= rightOperand;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator <=( Currency leftOperand, NullableInteger rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal <= rightOperand.RawInteger;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static bool operator <=( Currency leftOperand, int rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal <= rightOperand;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#endregion");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#region Mathematical Operator Support");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#region Addition");

            output.WriteLine();

            // Every arithmetic operator in this region returns a plain decimal, not a Currency, so
            // the result carries no Code. Assigning it to a Currency goes through the implicit
            // decimal conversion and gets the default Code.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator +( Currency leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            // Adding two Currency values needs matching Codes. A mismatch throws
            // NotImplementedException with both Codes in the message, before any arithmetic is
            // done.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if ( leftOperand.Code != rightOperand.Code ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var errorMessage = string.Format( \"Currently unable to add currencies with differing Country Code values. ({0} + {1})\", leftOperand.Code, rightOperand.Code );");
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "throw new NotImplementedException( errorMessage );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // Rounded amounts are added. For example, 10.25 plus 2.50 with equal Codes returns the
            // decimal 12.75.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal + rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();
            // The same Code check applies when the right side is a NullableCurrency, and its
            // rounded amount is used.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator +( Currency leftOperand, NullableCurrency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if ( leftOperand.Code != rightOperand.Code ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var errorMessage = string.Format( \"Currently unable to add currencies with differing Country Code values. ({0} + {1})\", leftOperand.Code, rightOperand.Code );");
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "throw new NotImplementedException( errorMessage );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal + rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // A NullableDecimal with no value counts as 0 here, so adding it returns the
            // Currency's rounded amount unchanged.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator +( Currency leftOperand, NullableDecimal rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal + rightOperand.RawDecimal.GetValueOrDefault();");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator +( Currency leftOperand, decimal rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal + rightOperand;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // C# picks operators by operand order, so decimal plus Currency needs its own overload
            // alongside Currency plus decimal. It returns the same sum.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator +( decimal leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand + rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // The int is widened to decimal. Adding 3 to a Currency of 1.5 gives 4.5.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator +( Currency leftOperand, int rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal + rightOperand;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator +( int leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand + rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // A NullableInteger with no value adds 0.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator +( Currency leftOperand, NullableInteger rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal + rightOperand.RawInteger.GetValueOrDefault();");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#endregion");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#region Subtraction");

            output.WriteLine();

            // Subtraction follows the addition rules: Codes must match for Currency and
            // NullableCurrency operands, and a mismatch throws NotImplementedException.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator -( Currency leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if ( leftOperand.Code != rightOperand.Code ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var errorMessage = string.Format( \"Currently unable to subtract currencies with differing Country Code values. ({0} - {1})\", leftOperand.Code, rightOperand.Code );");
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "throw new NotImplementedException( errorMessage );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // The result is left minus right on rounded amounts, so 10.00 minus 2.50 returns 7.50.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal - rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator -( Currency leftOperand, NullableCurrency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if ( leftOperand.Code != rightOperand.Code ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var errorMessage = string.Format( \"Currently unable to subtract currencies with differing Country Code values. ({0} - {1})\", leftOperand.Code, rightOperand.Code );");
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "throw new NotImplementedException( errorMessage );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal - rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // A missing NullableDecimal value subtracts 0, so the result is the Currency's own
            // rounded amount.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator -( Currency leftOperand, NullableDecimal rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal - rightOperand.RawDecimal.GetValueOrDefault();");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator -( Currency leftOperand, decimal rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal - rightOperand;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // Order matters here. With a Currency of 2.5, 10m minus it returns 7.5, while the
            // Currency minus 10m overload above returns -7.5.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator -( decimal leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand - rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator -( Currency leftOperand, int rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal - rightOperand;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // The int is widened to decimal before subtracting the rounded amount.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator -( int leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand - rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator -( Currency leftOperand, NullableInteger rightOperand ) {");

            context.IncreaseTab();

            // A missing NullableInteger value subtracts 0.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal - rightOperand.RawInteger.GetValueOrDefault();");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#endregion");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#region Multiplication");

            output.WriteLine();

            // Multiplying two Currency values also needs matching Codes. The product of the two
            // rounded amounts is returned as a bare decimal.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator *( Currency leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if ( leftOperand.Code != rightOperand.Code ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var errorMessage = string.Format( \"Currently unable to multiply currencies with differing Country Code values. ({0} * {1})\", leftOperand.Code, rightOperand.Code );");
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "throw new NotImplementedException( errorMessage );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal * rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // A NullableCurrency right operand gets the same Code check before its rounded amount
            // is used.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator *( Currency leftOperand, NullableCurrency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if ( leftOperand.Code != rightOperand.Code ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var errorMessage = string.Format( \"Currently unable to multiply currencies with differing Country Code values. ({0} * {1})\", leftOperand.Code, rightOperand.Code );");
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "throw new NotImplementedException( errorMessage );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal * rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator *( Currency leftOperand, NullableDecimal rightOperand ) {");

            context.IncreaseTab();

            // A NullableDecimal with no value multiplies by 0, so the result is 0 whatever the
            // Currency holds.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal * rightOperand.RawDecimal.GetValueOrDefault();");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // This line is written into the generated file as an ordinary C# comment and changes
            // nothing in the emitted operator.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "// TODO: Move to NullableDecimal ( QX )");

            // C# accepts this operator inside Currency because one of its operands is Currency. A
            // missing left value gives 0.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator *( NullableDecimal leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RawDecimal.GetValueOrDefault() * rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator *( Currency leftOperand, decimal rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal * rightOperand;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // The reversed order lets a decimal factor stand on the left. It yields the same
            // product as the Currency-first overload.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator *( decimal leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand * rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // A missing NullableInteger value multiplies by 0.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator *( Currency leftOperand, NullableInteger rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal * rightOperand.RawInteger.GetValueOrDefault();");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator *( Currency leftOperand, int rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal * rightOperand;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // The int is widened to decimal, so 3 times a Currency of 1.25 gives 3.75.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator *( int leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand * rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#endregion");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#region Division");

            output.WriteLine();

            // Division keeps the same Code rule for Currency operands. Any overload in this region
            // whose divisor evaluates to 0 throws DivideByZeroException, which is how C# decimal
            // division behaves.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator /( Currency leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if ( leftOperand.Code != rightOperand.Code ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var errorMessage = string.Format( \"Currently unable to divide currencies with differing Country Code values. ({0} / {1})\", leftOperand.Code, rightOperand.Code );");
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "throw new NotImplementedException( errorMessage );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // Dividing amounts with the same Code gives a plain ratio. For example, 10.00 divided
            // by 4.00 returns 2.5.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal / rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator /( Currency leftOperand, NullableCurrency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if ( leftOperand.Code != rightOperand.Code ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var errorMessage = string.Format( \"Currently unable to divide currencies with differing Country Code values. ({0} / {1})\", leftOperand.Code, rightOperand.Code );");
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "throw new NotImplementedException( errorMessage );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // A NullableCurrency divisor is checked for a matching Code, and then its rounded
            // amount is used.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal / rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator /( Currency leftOperand, NullableDecimal rightOperand ) {");

            context.IncreaseTab();

            // A NullableDecimal with no value becomes 0 through GetValueOrDefault, so dividing by
            // it throws DivideByZeroException.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal / rightOperand.RawDecimal.GetValueOrDefault();");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "// TODO: Move to NullableDecimal ( QX )");

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator /( NullableDecimal leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            // A missing left value becomes 0 and the result is 0. A Currency divisor of 0 still
            // throws.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RawDecimal.GetValueOrDefault() / rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator /( Currency leftOperand, decimal rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal / rightOperand;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // The decimal is the dividend here. 10m divided by a Currency of 4 returns 2.5.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator /( decimal leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand / rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator /( Currency leftOperand, NullableInteger rightOperand ) {");

            context.IncreaseTab();

            // A NullableInteger with no value gives a divisor of 0 and therefore throws
            // DivideByZeroException.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal / rightOperand.RawInteger.GetValueOrDefault();");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator /( Currency leftOperand, int rightOperand ) {");

            context.IncreaseTab();

            // The int is widened to decimal, so a Currency of 10 divided by 4 gives 2.5, not 2.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand.RoundedDecimal / rightOperand;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static decimal operator /( int leftOperand, Currency rightOperand ) {");

            context.IncreaseTab();

            // Because the Currency side is decimal, the int is widened and the division is decimal
            // division. 1 divided by a Currency of 3 gives about 0.3333 rather than the integer 0.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return leftOperand / rightOperand.RoundedDecimal;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#endregion");

            output.WriteLine();

            // Closes the outer Mathematical Operator Support region, after the four inner regions
            // for the individual operators have each been closed.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#endregion");

            output.WriteLine();

            // The members below read and write Currency values as XML, using the serializer
            // helpers the generated class relies on.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#region Xml Support");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public override string ToString() {");

            context.IncreaseTab();

            // ToString returns the XML serialization of the instance, built by an XmlSerializer
            // for the runtime type, rather than the amount as text.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return SerializeToXml( this, new XmlSerializer( GetType() ) );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // Expects a wrapper node. A null node, or one with no children, gives null. Otherwise
            // only the first child is turned into a Currency.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static Currency LoadFromXmlNode( XmlNode serializedCurrencyXmlNode ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if ( serializedCurrencyXmlNode == null || serializedCurrencyXmlNode.ChildNodes.Count == 0 ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return null;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // Only FirstChild is read, so any further children of the wrapper are ignored.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return CreateInstanceFromXmlNode( serializedCurrencyXmlNode.FirstChild );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // A null node gives an empty list, not null. Each child node becomes one entry, in
            // document order.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static List<Currency> LoadListFromXmlNode( XmlNode serializedCurrencyXmlNode ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var list = new List<Currency>();");
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if ( serializedCurrencyXmlNode != null ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "foreach ( XmlNode childXmlNode in serializedCurrencyXmlNode.ChildNodes ) {");

            context.IncreaseTab();

            // CreateInstanceFromXmlNode can return null, for example for an empty Currency
            // element, so the list may contain null entries.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var item = CreateInstanceFromXmlNode( childXmlNode );");
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "list.Add( item );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return list;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // Chooses how to read a single node by its element name. The node must be non-null,
            // because its Name is read before either restore helper runs its own null check.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static Currency CreateInstanceFromXmlNode( XmlNode serializedCurrencyXmlNode ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var entityTypeName = serializedCurrencyXmlNode.Name;");

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "switch ( entityTypeName ) {");

            context.IncreaseTab();

            // The string switch is case-sensitive, so only an element named exactly Currency is
            // deserialized as a whole object. Each case ends with return, so no break is needed.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "case \"Currency\":");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return RestoreFromXmlNode( serializedCurrencyXmlNode );");

            context.DecreaseTab();

            // Any other element name is treated as a bare amount. For example, an element named
            // Amount with the text 12.50 yields a Currency of 12.50 with the default Code.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "default:");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return RestoreFromDecimalText( serializedCurrencyXmlNode );");

            context.DecreaseTab();

            // Two decreases are needed here: one to leave the default label's body and one to
            // leave the switch body, so that the switch's closing brace lines up with the switch
            // line.
            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // Rebuilds a full Currency, including its Code, from a serialized Currency element.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "private static Currency RestoreFromXmlNode( XmlNode serializedCurrencyXmlNode ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if ( serializedCurrencyXmlNode == null ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return null;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // An element with no content, such as an empty self-closed Currency element, gives
            // null instead of being passed to the serializer.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if ( string.IsNullOrEmpty( serializedCurrencyXmlNode.InnerXml ) ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return null;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // OuterXml is passed so that the serializer sees the Currency element itself as the
            // document root. new Currency().GetType() gives the same type as typeof(Currency).
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return ( Currency ) DeserializeFromXml( serializedCurrencyXmlNode.OuterXml, new XmlSerializer( new Currency().GetType() ) );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // Builds a Currency from an element whose text is just a number. Only the amount is
            // set; Code is not read from the XML.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "private static Currency RestoreFromDecimalText( XmlNode serializedCurrencyXmlNode ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if ( serializedCurrencyXmlNode == null ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return null;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // Empty text gives null rather than a zero amount, so an empty element is not read as
            // 0.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if ( string.IsNullOrEmpty( serializedCurrencyXmlNode.InnerText ) ) {");

            context.IncreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return null;");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // Convert.ToDecimal parses with the invariant culture, so the text "12.50" gives 12.50
            // whatever the current culture's decimal separator is. Non-numeric text throws
            // FormatException.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return new Currency( System.Convert.ToDecimal( serializedCurrencyXmlNode.InnerText, System.Globalization.CultureInfo.InvariantCulture ) );");

            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            output.WriteLine();

            // Closes the Xml Support region. It is the last region opened, so every #region in the
            // output now has its #endregion.
            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "#endregion");

            // Removes the class-body indent so that the class's closing brace lines up with its
            // declaration.
            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            // Removes the namespace indent. The level is then back where the copy started, so the
            // namespace brace lines up with the namespace line.
            context.DecreaseTab();

            output.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");

            // Returns the complete file text. Nothing is written to disk here; OutputClass does
            // that.
            return output.ToString();
        }
    }
}
