/*
 * Generates the service-layer Currency data contract for the project and writes it to
 * Library\<ProjectName>\Service\Model\Currency.cs under OutputPath. OutputClass composes the path,
 * gets the text from GenerateSource and passes both to FileWriter.Write. GenerateSource writes the
 * generated class line by line into a StringWriter. The class has using directives, a namespace,
 * an alias to the project's Model.Currency, two constructors, four serialized properties, an
 * Initialize method that copies from the model type, and a static Convert back to it. Indentation
 * comes from the context returned by CreateCopy, stepped in after each opening brace and out
 * before each closing one.
 */
using System.IO;

using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
    public class CurrencyServiceModelWriter
    {
        public static void OutputClass ( SourceCodeContext sourceCodeContext )
        {
            string path = string.Format ( "{0}\\Library\\{1}\\Service\\Model\\Currency.cs" ,
                                          sourceCodeContext.OutputPath ,
                                          sourceCodeContext.Project.ProjectName );

            string source = GenerateSource ( sourceCodeContext );

            FileWriter.Write ( path ,
                               source );
        }

        private static string GenerateSource ( SourceCodeContext sourceCodeContext )
        {
            StringWriter                writer             = new StringWriter ();
            SourceCodeContext           newSourceContext   = sourceCodeContext.CreateCopy ();

            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "using System.Runtime.Serialization;" );
            writer.WriteLine ();
            writer.WriteLine ( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using ProtoBuf;" );
            writer.WriteLine ();


            // The doubled brace at the end of a formatted line yields a single literal brace. The
            // constructor, Initialize and Convert headers also take the project name and need the
            // same doubling, while header lines written without arguments keep a single brace.
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "namespace {0}.Service.Model {{" ,
                               sourceCodeContext.Project.ProjectName );
            newSourceContext.IncreaseTab ();

            // The alias lets the generated code name the model type as <ProjectName>Currency,
            // since a bare Currency inside this namespace resolves to the data contract class
            // declared in it.
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "using {0}Currency = {0}.Model.Currency;" ,
                               sourceCodeContext.Project.ProjectName );
            writer.WriteLine ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// Currency Data Contract" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// </summary>" );
            // With [DataContract] on the generated class, only its [DataMember] properties take
            // part in data contract serialization.
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "[DataContract]" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "public class Currency {" );
            newSourceContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// Default Parameterless Constructor" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The parameterless constructor is written out because declaring the parameterized one
            // removes the compiler-supplied default, which code calling new Currency() needs.
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "public Currency() {}" );
            writer.WriteLine ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// Parameterized Constructor" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The generated constructor guards against null: a null model Currency leaves Id,
            // Symbol, Code and RawDecimal at their defaults instead of reaching Initialize, which
            // reads the argument's members without a check.
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "public Currency( {0}Currency currency ) {{" , sourceCodeContext.Project.ProjectName );
            newSourceContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "if ( currency != null ) {" );
            newSourceContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "Initialize( currency );" );
            newSourceContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "}" );
            newSourceContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "}" );
            writer.WriteLine ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// " );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// Retrieves the Id value of the internal VelroLor.Core.Common.CurrencyDefinition instance" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// " );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// </summary>" );
            // Order values 1 to 4 fix each property's position for serialization; renumbering or
            // reusing a value changes how previously serialized data lines up with these
            // properties.
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "[DataMember( Order = 1 )]" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "public int Id { get; set; }" );
            writer.WriteLine ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// Retrieves the Symbol value of the internal VelroLor.Core.Common.CurrencyDefinition instance" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// </summary>" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "[DataMember( Order = 2 )]" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "public string Symbol { get; set; }" );
            writer.WriteLine ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// Retrieves the Code value of the internal VelroLor.Core.Common.CurrencyDefinition instance" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// </summary>" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "[DataMember( Order = 3 )]" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "public string Code { get; set; }" );
            writer.WriteLine ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// Represents the decimal value of the Nullable currency" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// </summary>" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "[DataMember( Order = 4 ), CompatibilityLevel( CompatibilityLevel.Level240 )]" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "public decimal RawDecimal { get; set; }" );
            writer.WriteLine ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// Initialize Currency" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// </summary>" );
            // Initialize copies all four values, Symbol included, so a contract built from a model
            // instance mirrors it fully. Because it is protected, callers outside the class and
            // its subclasses reach it only through the parameterized constructor.
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "protected void Initialize( {0}Currency currency ) {{" , sourceCodeContext.Project.ProjectName );
            newSourceContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "Id = currency.Id;" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "Symbol = currency.Symbol;" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "Code = currency.Code;" );
            // Only RawDecimal crosses over; the model's RoundedDecimal and NumberOfDecimalPlaces,
            // which CurrencyMap also leaves out of the mapping, have no counterpart in this
            // contract.
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "RawDecimal = currency.RawDecimal;" );
            newSourceContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "}" );
            writer.WriteLine ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// Convert from Service Entity Currency" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "/// </summary>" );
            // Convert is not the mirror of Initialize: it builds a new model Currency and copies
            // one identity value plus RawDecimal, never Symbol. A null argument returns that fresh
            // default instance rather than null, so callers always get an object back.
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "public static {0}Currency Convert( Currency currency ) {{" , sourceCodeContext.Project.ProjectName );
            newSourceContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "var rehydratedCurrency = new {0}Currency();" , sourceCodeContext.Project.ProjectName );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "if ( currency == null ) {" );
            newSourceContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "return rehydratedCurrency;" );
            newSourceContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "}" );
            writer.WriteLine ();
            // Id takes precedence over Code, and Code is copied only when Id is zero. For example,
            // Id 5 with Code "EUR" gives a model with Id 5 and Code untouched; Id 0 with Code
            // "EUR" gives Code "EUR"; Id 0 with an empty or null Code copies neither.
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "if ( currency.Id != 0 ) {" );
            newSourceContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "rehydratedCurrency.Id = currency.Id;" );
            newSourceContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "}" );
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "else if ( !string.IsNullOrEmpty( currency.Code ) ) {" );
            newSourceContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "rehydratedCurrency.Code = currency.Code;" );
            newSourceContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "}" );
            // RawDecimal is copied whichever branch ran above, including when neither Id nor Code
            // was set.
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "rehydratedCurrency.RawDecimal = currency.RawDecimal;" );
            writer.WriteLine ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "return rehydratedCurrency;" );
            // This decrease closes Convert at class level; the two pairs after it close the class
            // and then the namespace, returning indentation to where the namespace header was
            // written.
            newSourceContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "}" );

            newSourceContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "}" );
            newSourceContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( newSourceContext.CurrentIndentationAmount ) + "}" );

            return writer.ToString ();
        }
    }
}
