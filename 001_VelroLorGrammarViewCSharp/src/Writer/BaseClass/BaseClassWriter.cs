/*
 * Writes the shared, non-view classes of the generated project from the parser settings. It builds
 * one SourceCodeContext and hands that same instance to every class writer in turn. The
 * web-specific writers run only for a web build, and the gRPC configuration and protos writers run
 * only when the service context also requires gRPC exposure. The last four helper writers run for
 * every build.
 */
namespace VelroLor.Grammar.View.CSharp.Writer.BaseClass;

using Common.CodeContext;
using Common.Interface;

/// <summary>
///     File creation class.
/// </summary>
public class BaseClassWriter
{
    public static void WriteBaseClasses(IParserSettings parserSettings)
    {
        SourceCodeContext sourceCodeContext = new(parserSettings);

        if (sourceCodeContext.Build.WebBuild)
        {
            BaseControllerWriter.OutputClass(sourceCodeContext);
            ErrorDisplayDetailWriter.OutputClass(sourceCodeContext);
            ErrorDisplayHtmlWriter.OutputClass(sourceCodeContext);
            ErrorDisplayWriter.OutputClass(sourceCodeContext);
            FileControllerWriter.OutputClass(sourceCodeContext);
            RenravelRequestMiddlewareWriter.OutputClass(sourceCodeContext);
            DataMaintenanceControllerWriter.OutputClass(sourceCodeContext);

            // This check sits inside the web check, so a non-web build never gets the gRPC
            // classes, even when the service context asks for them.
            if (sourceCodeContext.ServiceContext.RequiresGrpcExposureSupport)
            {
                GrpcConfigurationWriter.OutputClass(sourceCodeContext);
                ProtosControllerWriter.OutputClass(sourceCodeContext);
            }

            StartupWriter.OutputClass(sourceCodeContext);
            ProgramWriter.OutputClass(sourceCodeContext);
            WebConfigurationWriter.OutputClass(sourceCodeContext);
        }

        ChoiceOptionHelper.OutputClass(sourceCodeContext);
        OptionHelperWriter.OutputClass(sourceCodeContext);
        UiListExtentionWriter.OutputClass(sourceCodeContext);
        ViewElementFactoryWriter.OutputClass(sourceCodeContext);
    }
}
