/*
 * Turns an app-setting retrieval call into a C# expression on AppSettings.Instance, choosing the
 * typed getter from the method name.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Process.CSharp.Node {
  public class RetrieveAppSettingMethodCallNode : VelroLor.Grammar.Process.Node.RetrieveAppSettingMethodCallNode {

    public override string GenerateSource( SourceCodeContext sourceCodeContext ) {

      // Literal is the default argument; a qualified name, when present, replaces it. Either one
      // is inserted as-is, so it must already be valid C# text.
      string appSetting = Literal;
      if ( QualifiedNameNode != null ) {
        appSetting = QualifiedNameNode.FullyQualifiedName;
      }

      var sourceWriter = new StringWriter();

      // Example: RetrieveInteger with a Literal value of X yields
      // AppSettings.Instance.GetSettingInteger( X ).
      switch ( RetrieveAppSettingMethod ) {

        case "RetrieveText":
          sourceWriter.Write( "AppSettings.Instance.GetSettingString( {0} )", appSetting );
          break;

        case "RetrieveInteger":
          sourceWriter.Write( "AppSettings.Instance.GetSettingInteger( {0} )", appSetting );
          break;

        case "RetrieveDecimal":
          sourceWriter.Write( "AppSettings.Instance.GetSettingDecimal( {0} )", appSetting );
          break;

        case "RetrieveDate":
          sourceWriter.Write( "AppSettings.Instance.GetSettingDateTime( {0} )", appSetting );
          break;

        case "RetrieveYesNoQuestion":
          sourceWriter.Write( "AppSettings.Instance.GetSettingBoolean( {0} )", appSetting );
          break;

        // Any other method name stops generation with an exception rather than emitting code.
        default:
          throw new Exception( string.Format( "Unknown retrieve app setting method: {0}", RetrieveAppSettingMethod ) );

      }

      return sourceWriter.ToString();

    }

  }

}
