/*
 * Generates the C# source of a NullableCurrency model class and writes it into the project's
 * Library\<project name>\Model folder. OutputClass builds the target path and passes the text from
 * GenerateSource to FileWriter.Write. GenerateSource writes the code line by line into a
 * StringWriter and puts spaces in front of each line, taken from a context returned by CreateCopy.
 * It raises or lowers that indentation around every block, so the pairing of IncreaseTab and
 * DecreaseTab calls decides the layout. The emitted class derives from CurrencyDecimal and keeps a
 * nullable amount beside the base's plain one. It adds conversions, equality, comparison and
 * arithmetic operators against several numeric types, plus XML reading and writing.
 */
using System;
using System.IO;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
    /// <summary>
    /// Both members are static and the class has no fields, so everything the output depends on
    /// arrives through the SourceCodeContext argument.
    /// </summary>
    public class NullableCurrencyWriter {
        /// <summary>
        /// Builds the destination path, generates the text, then writes it. Generation finishes
        /// before FileWriter.Write is called, so an exception thrown while building the text means
        /// this method never reaches the write.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            // The path joins OutputPath, a Library folder, the project name and a Model folder
            // with backslashes: OutputPath Out and ProjectName Shop give
            // Out\Library\Shop\Model\NullableCurrency.cs. The file name is fixed, so every run
            // targets the same file. The same ProjectName also names the generated namespace,
            // which keeps folder and namespace in step.
            var fileName = string.Format( "{0}\\Library\\{1}\\Model\\NullableCurrency.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );
            var fileContent = GenerateSource( sourceCodeContext );

            // FileWriter.Write receives the complete text in a single call; creating folders and
            // treating an existing file are left to that method.
            FileWriter.Write( fileName, fileContent );
        }

        /// <summary>
        /// Returns the full source as one string. Each emitted line is the current indentation
        /// followed by literal text. Only the order of IncreaseTab and DecreaseTab calls decides
        /// how far a line is indented, and that affects the layout of the generated code, not its
        /// meaning.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            // StringWriter collects the lines in memory. Each WriteLine appends the writer's
            // newline, which defaults to Environment.NewLine, so line endings in the generated
            // file follow the machine running the generator.
            var contents = new StringWriter();
            
            // All indentation changes below are made on tempContext, the object CreateCopy
            // returns, and not on the sourceCodeContext parameter. Each IncreaseTab in this method
            // has a matching DecreaseTab, so the level is back where it started after the
            // namespace's closing brace.
            var tempContext = sourceCodeContext.CreateCopy();

            // "".PadLeft(n) yields n spaces, so CurrentIndentationAmount is used as a count of
            // space characters; a negative amount would make PadLeft throw
            // ArgumentOutOfRangeException. No IncreaseTab has run yet, so the using directives sit
            // at the context's starting level.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "using System;" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "using System.Xml;" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "using System.Xml.Serialization;" );
            contents.WriteLine();
            // The generated code needs these two namespaces to resolve when the target project
            // compiles; the generator writes them as plain text and checks nothing about them.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "using VelroLor.Core.Repository;" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
            contents.WriteLine();

            // This is the only WriteLine here that passes a format argument, so the namespace
            // brace must be doubled as {{ to come out as a single {. Every other line uses the
            // single-string overload, where braces pass through literally, including the {0}
            // placeholders in the generated error messages. Adding an argument to any of those
            // calls would turn them into format strings.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "namespace {0}.Model {{", tempContext.Project.ProjectName );
            // Indentation goes up after an opening line is written and down before its closing
            // brace is written, so each brace lines up with the line that opened it. This
            // namespace level is undone only at the very end of the method.
            tempContext.IncreaseTab();

            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "/// <summary>" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "/// Class used to represent Nullable <see cref=\"Currency\" /> instances" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The emitted type derives from CurrencyDecimal. Code, RoundedDecimal, the base
            // RawDecimal, SerializeToXml and DeserializeFromXml, all used below, are not generated
            // here and come from that base.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public class NullableCurrency : CurrencyDecimal {" );
            tempContext.IncreaseTab();
            
            // Holds the nullable amount and starts null, which is what makes an instance from the
            // parameterless constructor empty. Only the RawDecimal setter and the decimal?
            // constructor write it. The RawDecimal getter reads it, and so does Equals when
            // comparing against null.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "private decimal? _internalDecimal;" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "/// <summary>" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "/// Represents the <see langword=\"decimal\" /> value of the Nullable" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "/// currency" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "/// </summary>" );
            // Declared with new, this property hides the base RawDecimal instead of overriding it,
            // so the static type of the reference picks which one runs. Code holding a
            // NullableCurrency sees decimal? and can get null. Code holding the same object as
            // CurrencyDecimal reads the base value, which is 0 for an amount emptied through this
            // setter or the decimal? constructor.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public new decimal? RawDecimal {" );
            tempContext.IncreaseTab();
            // Returns the nullable field, so an empty amount comes back as null even though the
            // base holds 0 for it.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "get { return _internalDecimal; }" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "set {" );
            tempContext.IncreaseTab();
            // The setter pushes a plain decimal down to the base before storing the nullable
            // value, so after it runs, base members such as RoundedDecimal have a number to work
            // on. Setting null stores null in _internalDecimal and 0 in the base; setting 12.345
            // stores 12.345 in both.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "base.RawDecimal = value.GetValueOrDefault();" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "_internalDecimal = value;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();

            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "/// <summary>" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "/// Default Parameter-less constructor" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "/// </summary>" );
            // Leaves _internalDecimal at its default of null, so new NullableCurrency() is empty;
            // the base part gets whatever the base class's parameterless constructor sets. Convert
            // and RestoreFromXmlNode call this constructor, and XmlSerializer needs a public
            // parameterless constructor to create instances while deserializing.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public NullableCurrency() {}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "/// <summary>" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "/// Parameterized constructor allowing instantiation with a" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "/// <see langword=\"decimal\" /> value" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "/// </summary>" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "/// <param name=\"decimalAmount\">" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "/// <see cref=\"decimal\" /> value of the <see cref=\"Currency\" /> instance" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "/// </param>" );
            // The base constructor receives GetValueOrDefault(), so a null argument reaches it as
            // 0 and the base never sees null: NullableCurrency(null) gives the base 0, and
            // NullableCurrency(7.5m) gives it 7.5.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public NullableCurrency( decimal? decimalAmount ) : base( decimalAmount.GetValueOrDefault() ) {" );
            tempContext.IncreaseTab();
            // Inside the class this name binds to the hiding decimal? property, so this assignment
            // runs the setter above and sets the base value and _internalDecimal to the same
            // non-null number.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "RawDecimal = decimalAmount.GetValueOrDefault();" );
            // This line must come after the setter call. The setter has just stored
            // GetValueOrDefault() in _internalDecimal, and only this assignment puts a null
            // argument back. Traced with null: the base gets 0, the setter stores 0 in both
            // places, then _internalDecimal becomes null. Swapping the two lines would turn every
            // empty amount into 0.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "_internalDecimal = decimalAmount;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();

            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#region Manual Conversion" );
            contents.WriteLine();
            // Unlike the implicit conversion from Currency further down, this method copies Code
            // as well as the amount, and it accepts a null Currency instead of throwing.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static NullableCurrency Convert( Currency currencyValue ) {" );
            tempContext.IncreaseTab();
            // A null Currency yields an empty NullableCurrency rather than null, so both branches
            // hand back a new instance.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "if ( currencyValue == null ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return new NullableCurrency();" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // The object initializer runs after the parameterless constructor. It sets Code first,
            // then RawDecimal through the hiding setter, which fills both the base value and the
            // nullable field from the source amount.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return new NullableCurrency {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "Code = currencyValue.Code," );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "RawDecimal = currencyValue.RawDecimal" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "};" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#endregion" );
            contents.WriteLine();

            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#region ICloneable Implementation" );
            contents.WriteLine();
            // Overrides the base Clone; the result is typed object, so callers cast it back to
            // NullableCurrency.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public override object Clone() {" );
            tempContext.IncreaseTab();
            // While RepositoryStatus.ChangeAuditInProgress is true, Clone returns this same
            // instance rather than a copy, so any change made through the result also changes the
            // original during that time.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "if ( RepositoryStatus.ChangeAuditInProgress ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return this;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // RawDecimal here is the hiding decimal? property, so an empty source gives an empty
            // clone through the decimal? constructor rather than one holding 0. Code is copied by
            // the initializer after construction. A clone of an empty instance has
            // _internalDecimal null, base value 0 and the same Code.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return new NullableCurrency( RawDecimal ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "Code = Code" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "};" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#endregion" );
            contents.WriteLine();

            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#region Implicit Conversion Support" );
            contents.WriteLine();
            // The decimal converts implicitly to decimal?, so this conversion reaches the decimal?
            // constructor and gives a non-empty value; Code is left as the constructors set it.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static implicit operator NullableCurrency( decimal decimalValue ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return new NullableCurrency( decimalValue );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // The argument is dereferenced with no null check, so converting a null
            // NullableDecimal reference throws NullReferenceException instead of giving an empty
            // result.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static implicit operator NullableCurrency( NullableDecimal decimalValue ) {" );
            tempContext.IncreaseTab();
            // An empty NullableDecimal becomes an empty NullableCurrency.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return new NullableCurrency( decimalValue.RawDecimal );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // integerValue widens to decimal and then to decimal? for the constructor call, so 42
            // becomes a NullableCurrency holding exactly 42, and the result is never empty.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static implicit operator NullableCurrency( int integerValue ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return new NullableCurrency( integerValue );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static implicit operator NullableCurrency( NullableInteger integerValue ) {" );
            tempContext.IncreaseTab();
            // An empty NullableInteger becomes an empty amount. A null reference passed in throws
            // at the RawInteger access.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return new NullableCurrency( integerValue.RawInteger );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // Only the amount is taken from the Currency, not its Code, unlike Convert above, so
            // the result keeps the Code the constructor leaves. A null Currency reference throws
            // at the RawDecimal access. Because the conversion is implicit, the compiler also
            // applies it wherever a Currency is passed for a NullableCurrency parameter.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static implicit operator NullableCurrency( Currency decimalValue ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return new NullableCurrency( decimalValue.RawDecimal );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // Returns the rounded value, not the raw one, so assigning a NullableCurrency to a
            // decimal drops digits beyond what RoundedDecimal keeps. An empty amount is read
            // through the base value and does not come out as null. A null reference throws
            // NullReferenceException.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static implicit operator decimal( NullableCurrency nullableCurrency ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return nullableCurrency.RoundedDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#endregion" );
            contents.WriteLine();

            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#region Equality Support" );
            contents.WriteLine();
            // The is test is false for null and for an object of any other type, including a
            // Currency with the same amount. So Equals(object) with a null argument returns false
            // even where the typed overload below would return true for an empty instance.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public override bool Equals( object obj ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return obj is NullableCurrency && Equals( ( NullableCurrency ) obj );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // The result depends on whether the argument reference is null and otherwise on
            // rounded amount and Code. Whether the argument itself holds an amount is never
            // checked.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public bool Equals( NullableCurrency comparisonNullableCurrency ) {" );
            tempContext.IncreaseTab();
            // A null argument counts as equal to an empty instance: x.Equals(null) is true when x
            // holds no amount and false when it holds any amount, including 0.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "if ( ReferenceEquals( comparisonNullableCurrency, null ) ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return _internalDecimal == null;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // Two non-null instances compare by rounded amount and Code only, and _internalDecimal
            // is not read, while an empty instance and one holding 0 both passed 0 to the base.
            // Two amounts of 10.004 and 10.001 with the same Code are equal whenever
            // RoundedDecimal rounds both to the same value.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return RoundedDecimal == comparisonNullableCurrency.RoundedDecimal && Code == comparisonNullableCurrency.Code;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public override int GetHashCode() {" );
            tempContext.IncreaseTab();
            // Uses only RoundedDecimal, which Equals compares, so instances that are equal after
            // rounding hash alike.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return RoundedDecimal.GetHashCode();" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // After the null check this defers to Equals, so x == null for a non-null x follows
            // the null rule in Equals and is true when x is empty.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator ==( NullableCurrency leftOperand, NullableCurrency rightOperand ) {" );
            tempContext.IncreaseTab();
            // With a null left operand the result depends only on whether the right one is also
            // null. So null == x is false for any non-null x, even an empty one, while x == null
            // can be true for that same x.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "if ( ReferenceEquals( leftOperand, null ) ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return ReferenceEquals( rightOperand, null );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.Equals( rightOperand );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // Defined as the negation of ==, so it takes on all of ==’s null handling, and any
            // change to == changes this operator too.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator !=( NullableCurrency leftOperand, NullableCurrency rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return !( leftOperand == rightOperand );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#endregion" );
            contents.WriteLine();

            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#region Comparison Support" );
            contents.WriteLine();
            // No comparison operator checks Code or null. Operands with different Codes are
            // compared by amount alone, and a null NullableCurrency or Currency operand throws
            // NullReferenceException at the member access.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator >( NullableCurrency leftOperand, NullableCurrency rightOperand ) {" );
            tempContext.IncreaseTab();
            // Both sides are rounded before comparing, so two amounts that RoundedDecimal maps to
            // the same value are neither greater nor less than each other.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal > rightOperand.RoundedDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator >( NullableCurrency leftOperand, Currency rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal > rightOperand.RoundedDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // The right side's RawDecimal is nullable, since the arithmetic overloads call
            // GetValueOrDefault on it, and it is used unrounded. The comparison is therefore
            // lifted: with an empty right operand the result is false whatever the left amount is.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator >( NullableCurrency leftOperand, NullableDecimal rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal > rightOperand.RawDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator >( NullableCurrency leftOperand, decimal rightOperand ) {" );
            tempContext.IncreaseTab();
            // A plain decimal right operand is compared without rounding: a RoundedDecimal of
            // 10.00 is not greater than 10.001 but is greater than 9.999.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal > rightOperand;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // RawInteger is likewise nullable and converts to decimal? for a lifted comparison, so
            // an empty NullableInteger makes 5 > empty and 5 < empty both false.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator >( NullableCurrency leftOperand, NullableInteger rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal > rightOperand.RawInteger;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator >( NullableCurrency leftOperand, int rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal > rightOperand;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // The < overloads mirror the > set operand for operand, comparing the left
            // RoundedDecimal with the same right-hand members and with the same false result for
            // empty nullable right operands.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator <( NullableCurrency leftOperand, NullableCurrency rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal < rightOperand.RoundedDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator <( NullableCurrency leftOperand, Currency rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal < rightOperand.RoundedDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator <( NullableCurrency leftOperand, NullableDecimal rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal < rightOperand.RawDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator <( NullableCurrency leftOperand, decimal rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal < rightOperand;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator <( NullableCurrency leftOperand, NullableInteger rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal < rightOperand.RawInteger;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator <( NullableCurrency leftOperand, int rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal < rightOperand;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator >=( NullableCurrency leftOperand, NullableCurrency rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal >= rightOperand.RoundedDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator >=( NullableCurrency leftOperand, Currency rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal >= rightOperand.RoundedDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // Lifted comparisons with null are false, so a >= b is not the same as !(a < b) here:
            // with an empty NullableDecimal on the right, both a >= b and a < b are false.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator >=( NullableCurrency leftOperand, NullableDecimal rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal >= rightOperand.RawDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator >=( NullableCurrency leftOperand, decimal rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal >= rightOperand;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator >=( NullableCurrency leftOperand, NullableInteger rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal >= rightOperand.RawInteger;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator >=( NullableCurrency leftOperand, int rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal >= rightOperand;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // The <= set follows the same pattern, so an empty nullable right operand gives false
            // here as well rather than being treated as 0.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator <=( NullableCurrency leftOperand, NullableCurrency rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal <= rightOperand.RoundedDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator <=( NullableCurrency leftOperand, Currency rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal <= rightOperand.RoundedDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator <=( NullableCurrency leftOperand, NullableDecimal rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal <= rightOperand.RawDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator <=( NullableCurrency leftOperand, decimal rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal <= rightOperand;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator <=( NullableCurrency leftOperand, NullableInteger rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal <= rightOperand.RawInteger;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static bool operator <=( NullableCurrency leftOperand, int rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal <= rightOperand;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#endregion" );
            contents.WriteLine();

            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#region Mathematical Operator Support" );
            contents.WriteLine();

            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#region Addition" );
            contents.WriteLine();
            // Each arithmetic operator returns a plain decimal, not a NullableCurrency, so the
            // result carries no Code. An empty left operand does not make the result empty; it
            // takes part through its RoundedDecimal.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator +( NullableCurrency leftOperand, NullableCurrency rightOperand ) {" );
            tempContext.IncreaseTab();
            // Only the overloads where both sides carry a Code, NullableCurrency with
            // NullableCurrency or with Currency, test Codes. On a mismatch they throw
            // NotImplementedException naming both Codes. The decimal, int, NullableDecimal and
            // NullableInteger overloads skip the test.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "if ( leftOperand.Code != rightOperand.Code ) {" );
            tempContext.IncreaseTab();
            // This is an ordinary string literal passed to the single-argument WriteLine, so the
            // escaped quotes and the {0} and {1} placeholders reach the output unchanged and are
            // filled only when the generated code runs: Codes A and B give a message ending in (A
            // + B).
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "var errorMessage = string.Format( \"Currently unable to add currencies with differing Country Code values. ({0} + {1})\", leftOperand.Code, rightOperand.Code );" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "throw new NotImplementedException( errorMessage );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal + rightOperand.RoundedDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator +( NullableCurrency leftOperand, Currency rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "if ( leftOperand.Code != rightOperand.Code ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "var errorMessage = string.Format( \"Currently unable to add currencies with differing Country Code values. ({0} + {1})\", leftOperand.Code, rightOperand.Code );" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "throw new NotImplementedException( errorMessage );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal + rightOperand.RoundedDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // An empty NullableDecimal counts as 0 through GetValueOrDefault, so 5 + empty gives
            // 5. In the comparison operators an empty right operand makes the result false
            // instead.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator +( NullableCurrency leftOperand, NullableDecimal rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal + rightOperand.RawDecimal.GetValueOrDefault();" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // Plain decimal and int operands have no Code and are added without rounding: a
            // RoundedDecimal of 10.00 plus 0.005 returns 10.005.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator +( NullableCurrency leftOperand, decimal rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal + rightOperand;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator +( NullableCurrency leftOperand, NullableInteger rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal + rightOperand.RawInteger.GetValueOrDefault();" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator +( NullableCurrency leftOperand, int rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal + rightOperand;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#endregion" );
            contents.WriteLine();
            
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#region Subtraction" );
            contents.WriteLine();
            // Subtraction repeats the checks and operand types of addition. The Code test runs
            // before any arithmetic, so mismatched Codes throw even when both amounts are 0.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator -( NullableCurrency leftOperand, NullableCurrency rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "if ( leftOperand.Code != rightOperand.Code ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "var errorMessage = string.Format( \"Currently unable to subtract currencies with differing Country Code values. ({0} - {1})\", leftOperand.Code, rightOperand.Code );" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "throw new NotImplementedException( errorMessage );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal - rightOperand.RoundedDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator -( NullableCurrency leftOperand, Currency rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "if ( leftOperand.Code != rightOperand.Code ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "var errorMessage = string.Format( \"Currently unable to subtract currencies with differing Country Code values. ({0} - {1})\", leftOperand.Code, rightOperand.Code );" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "throw new NotImplementedException( errorMessage );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal - rightOperand.RoundedDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator -( NullableCurrency leftOperand, NullableDecimal rightOperand ) {" );
            tempContext.IncreaseTab();
            // Subtracting an empty NullableDecimal subtracts 0, which leaves the rounded left
            // amount unchanged.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal - rightOperand.RawDecimal.GetValueOrDefault();" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator -( NullableCurrency leftOperand, decimal rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal - rightOperand;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator -( NullableCurrency leftOperand, NullableInteger rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal - rightOperand.RawInteger.GetValueOrDefault();" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator -( NullableCurrency leftOperand, int rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal - rightOperand;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#endregion" );
            contents.WriteLine();

            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#region Multiplication" );
            contents.WriteLine();
            // The product of two currency amounts comes back as a bare decimal with no further
            // rounding: rounded amounts of 2.50 and 4.00 give 10.0000, since decimal
            // multiplication adds the operands' scales.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator *( NullableCurrency leftOperand, NullableCurrency rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "if ( leftOperand.Code != rightOperand.Code ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "var errorMessage = string.Format( \"Currently unable to multiply currencies with differing Country Code values. ({0} * {1})\", leftOperand.Code, rightOperand.Code );" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "throw new NotImplementedException( errorMessage );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal * rightOperand.RoundedDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator *( NullableCurrency leftOperand, Currency rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "if ( leftOperand.Code != rightOperand.Code ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "var errorMessage = string.Format( \"Currently unable to multiply currencies with differing Country Code values. ({0} * {1})\", leftOperand.Code, rightOperand.Code );" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "throw new NotImplementedException( errorMessage );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal * rightOperand.RoundedDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator *( NullableCurrency leftOperand, NullableDecimal rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal * rightOperand.RawDecimal.GetValueOrDefault();" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator *( NullableCurrency leftOperand, decimal rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal * rightOperand;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator *( NullableCurrency leftOperand, NullableInteger rightOperand ) {" );
            tempContext.IncreaseTab();
            // An empty NullableInteger multiplies as 0, so the product is 0 rather than empty.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal * rightOperand.RawInteger.GetValueOrDefault();" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator *( NullableCurrency leftOperand, int rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal * rightOperand;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#endregion" );
            contents.WriteLine();
            
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#region Division" );
            contents.WriteLine();
            // Quotients are not rounded either: rounded amounts of 10 and 3 give
            // 3.3333333333333333333333333333. When the right RoundedDecimal is 0, decimal division
            // throws DivideByZeroException once the Code test has passed.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator /( NullableCurrency leftOperand, NullableCurrency rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "if ( leftOperand.Code != rightOperand.Code ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "var errorMessage = string.Format( \"Currently unable to divide currencies with differing Country Code values. ({0} / {1})\", leftOperand.Code, rightOperand.Code );" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "throw new NotImplementedException( errorMessage );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal / rightOperand.RoundedDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator /( NullableCurrency leftOperand, Currency rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "if ( leftOperand.Code != rightOperand.Code ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "var errorMessage = string.Format( \"Currently unable to divide currencies with differing Country Code values. ({0} / {1})\", leftOperand.Code, rightOperand.Code );" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "throw new NotImplementedException( errorMessage );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal / rightOperand.RoundedDecimal;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator /( NullableCurrency leftOperand, NullableDecimal rightOperand ) {" );
            tempContext.IncreaseTab();
            // GetValueOrDefault turns an empty right operand into 0, so dividing by an empty
            // NullableDecimal throws DivideByZeroException instead of giving an empty result; the
            // NullableInteger overload below behaves the same way.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal / rightOperand.RawDecimal.GetValueOrDefault();" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator /( NullableCurrency leftOperand, decimal rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal / rightOperand;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator /( NullableCurrency leftOperand, NullableInteger rightOperand ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal / rightOperand.RawInteger.GetValueOrDefault();" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static decimal operator /( NullableCurrency leftOperand, int rightOperand ) {" );
            tempContext.IncreaseTab();
            // The int converts to decimal before dividing, so this is not integer division: a
            // rounded amount of 10 divided by 4 gives 2.5, and a divisor of 0 throws
            // DivideByZeroException.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return leftOperand.RoundedDecimal / rightOperand;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#endregion" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#endregion" );
            contents.WriteLine();

            // These members turn instances into XML text and back. Reading accepts either a
            // serialized NullableCurrency element or any other node whose text is a number.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#region Xml Support" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public override string ToString() {" );
            tempContext.IncreaseTab();
            // ToString returns XML, not a formatted amount, so string concatenation or
            // interpolation with a NullableCurrency embeds serialized XML. Passing GetType() makes
            // a derived type serialize as its own type.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return SerializeToXml( this, new XmlSerializer( GetType() ) );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // Expects a wrapper node and reads only its first child; any further children are
            // ignored here, while LoadListFromXmlNode reads all of them.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static NullableCurrency LoadFromXmlNode( XmlNode serializedNullableCurrencyXmlNode ) {" );
            tempContext.IncreaseTab();
            // A null node, or one with no children, returns null rather than an empty
            // NullableCurrency, so callers have to handle null here even though Convert never
            // returns it.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "if ( serializedNullableCurrencyXmlNode == null || serializedNullableCurrencyXmlNode.ChildNodes.Count == 0 ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return null;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // FirstChild cannot be null after the ChildNodes.Count test. If that first child is a
            // text node, its name is #text and it takes the decimal-text path.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return CreateInstanceFromXmlNode( serializedNullableCurrencyXmlNode.FirstChild );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // Returns an empty list for a null node and never null; otherwise the list has one
            // entry per child, in document order.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "public static List<NullableCurrency> LoadListFromXmlNode( XmlNode serializedNullableCurrencyXmlNode ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "var list = new List<NullableCurrency>();" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "if ( serializedNullableCurrencyXmlNode != null ) {" );
            tempContext.IncreaseTab();
            // ChildNodes holds every kind of child, such as text and comment nodes as well as
            // elements, and each one is passed on. A child with empty content adds a null entry,
            // so the list can contain nulls. A child whose text is not a number throws and ends
            // the whole load.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "foreach ( XmlNode childXmlNode in serializedNullableCurrencyXmlNode.ChildNodes ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "var item = CreateInstanceFromXmlNode( childXmlNode );" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "list.Add( item );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return list;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // Picks the restore path by the node's name alone. The exact, case-sensitive name
            // NullableCurrency means a full serialized object, and any other name means the node's
            // text is a bare number.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "private static NullableCurrency CreateInstanceFromXmlNode( XmlNode serializedNullableCurrencyXmlNode ) {" );
            tempContext.IncreaseTab();
            // XmlNode.Name is the qualified name, so an element written with a prefix, such as
            // ns:NullableCurrency, does not match the case below and is read as decimal text
            // instead.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "var entityTypeName = serializedNullableCurrencyXmlNode.Name;" );
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "switch ( entityTypeName ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "case \"NullableCurrency\":" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return RestoreFromXmlNode( serializedNullableCurrencyXmlNode );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "default:" );
            tempContext.IncreaseTab();
            // Every other name lands here, so <Amount>12.50</Amount> becomes a NullableCurrency of
            // 12.50 with the Code the constructor leaves.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return RestoreFromDecimalText( serializedNullableCurrencyXmlNode );" );
            // The switch took two indentation levels, one for the case labels and one for their
            // bodies. So two DecreaseTab calls are needed before the switch's closing brace, and
            // one more before the method's.
            tempContext.DecreaseTab();
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // Deserializes a complete NullableCurrency element with XmlSerializer, so Code and
            // amount are restored together.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "private static NullableCurrency RestoreFromXmlNode( XmlNode serializedNullableCurrencyXmlNode ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "if ( serializedNullableCurrencyXmlNode == null ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return null;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // An element with no inner markup, such as <NullableCurrency /> or an open and close
            // tag with nothing between, returns null instead of an empty instance.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "if ( string.IsNullOrEmpty( serializedNullableCurrencyXmlNode.InnerXml ) ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return null;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // OuterXml is passed so that the serializer sees the root element itself. new
            // NullableCurrency().GetType() is the same type as typeof(NullableCurrency) but
            // constructs one extra instance. The cast throws InvalidCastException if
            // DeserializeFromXml returns some other type.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return ( NullableCurrency ) DeserializeFromXml( serializedNullableCurrencyXmlNode.OuterXml, new XmlSerializer( new NullableCurrency().GetType() ) );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // Reads a node whose whole text content is one decimal number and wraps it in a
            // non-empty NullableCurrency.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "private static NullableCurrency RestoreFromDecimalText( XmlNode serializedNullableCurrencyXmlNode ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "if ( serializedNullableCurrencyXmlNode == null ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return null;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // Empty text returns null. Whitespace-only text is not empty, so it goes on to
            // Convert.ToDecimal, which finds no digits and throws FormatException.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "if ( string.IsNullOrEmpty( serializedNullableCurrencyXmlNode.InnerText ) ) {" );
            tempContext.IncreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return null;" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            // Convert.ToDecimal parses with the invariant culture, so the text reads the same on
            // every locale. Non-numeric text throws FormatException, and out-of-range
            // text throws OverflowException.
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "return new NullableCurrency( System.Convert.ToDecimal( serializedNullableCurrencyXmlNode.InnerText, System.Globalization.CultureInfo.InvariantCulture ) );" );
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );
            contents.WriteLine();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "#endregion" );

            // Closes the generated class; the level drops back to the namespace body before the
            // brace is written.
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );

            // Closes the namespace. After this DecreaseTab, tempContext is back at its starting
            // level, because every increase above has been matched.
            tempContext.DecreaseTab();
            contents.WriteLine( "".PadLeft( tempContext.CurrentIndentationAmount ) + "}" );

            // Returns everything written to the StringWriter as one string, ending with the
            // newline after the namespace's closing brace.
            return contents.ToString();
        }
    }
}
