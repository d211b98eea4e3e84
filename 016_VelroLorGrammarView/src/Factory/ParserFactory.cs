/*
 * Builds each view parser on its first request and returns the same cached instance on later
 * calls. Each getter fills its own static field through the inherited CreateParserBase, passing a
 * parser type name and a namespace string, so every caller of a getter shares one parser object.
 */
using VelroLor.Grammar.Common.Factory;
using VelroLor.Grammar.Common.Parser;

// ReSharper disable InconsistentNaming

namespace VelroLor.Grammar.View.Factory
{
  public class ParserFactory : ParserFactoryBase<SourceCodeContext>
  {
    private static ParserBase<SourceCodeContext> _cSharpViewParser;
    private static ParserBase<SourceCodeContext> _cSharpViewElementParser;

    public static ParserBase<SourceCodeContext> GetViewParser()
    {
      // The ?? keeps a stored parser once set; a null result would leave the field empty, and the
      // next call would try again.
      return _cSharpViewParser ?? (_cSharpViewParser =
               CreateParserBase("VelroLor.Grammar.View.CSharp.Parser.ViewParser", "VelroLor.Grammar.View.CSharp"));
    }

    public static ParserBase<SourceCodeContext> GetViewElementParser()
    {
      return _cSharpViewElementParser ?? (_cSharpViewElementParser =
               CreateParserBase("VelroLor.Grammar.View.CSharp.Parser.ViewElementParser", "VelroLor.Grammar.View.CSharp"));
    }
  }
}
