/*
 * Runs the base-class writers of the C# process generator in a fixed sequence, each producing one
 * generated file from the same SourceCodeContext built from the parser settings.
 * ApiKeySecurityDtoWriter and BaseRenravelGrpcServiceWriter do their indentation on the object
 * returned by CreateCopy rather than on this shared one. The gRPC interface writer runs last and
 * only under a condition read from that context.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass
{
    /// <summary>
    ///
    /// Class BaseClassWriter.
    ///
    /// </summary>
    public class BaseClassWriter
    {
        /// <summary>
        ///
        /// Writes the base classes.
        ///
        /// </summary>
        /// <param name="parserSettings"> The parser settings. </param>
        public static void WriteBaseClasses(IParserSettings parserSettings)
        {
            // Created once, and this same instance is passed to every writer call below, including
            // the conditional gRPC one.
            SourceCodeContext sourceCodeContext = new SourceCodeContext(parserSettings);
            // The calls run strictly in this order. Each is a void static call with no error
            // handling here, so an exception thrown by one leaves every later file unwritten.
            EntityDbContextGenerated1Writer.OutputClass(sourceCodeContext);
            ProcessFactoryWriter.OutputClass(sourceCodeContext);
            ProjectProcessWriter.OutputClass(sourceCodeContext);
            ProjectViewProcessWriter.OutputClass(sourceCodeContext);
            ProjectServiceProcessWriter.OutputClass(sourceCodeContext);
            ValidationResultExceptionWriter.OutputClass(sourceCodeContext);
            ValidationCheckWriter.OutputClass(sourceCodeContext);
            TestAssertionWriter.OutputClass(sourceCodeContext);
            TestWriter.OutputClass(sourceCodeContext);
            UiValidationWriter.OutputClass(sourceCodeContext);
            UiValidationResultWriter.OutputClass(sourceCodeContext);
            UiParameterWriter.OutputClass(sourceCodeContext);
            StringConverterWriter.OutputClass(sourceCodeContext);
            UiStringConverterWriter.OutputClass(sourceCodeContext);
            SettingsWriter.OutputClass(sourceCodeContext);
            RestServiceElementWriter.OutputClass(sourceCodeContext);
            RestServicesCollectionWriter.OutputClass(sourceCodeContext);
            RestServiceSectionWriter.OutputClass(sourceCodeContext);
            SecurityDefinitionElementWriter.OutputClass(sourceCodeContext);
            SecurityDefinitionsCollectionWriter.OutputClass(sourceCodeContext);
            ServiceAddressCollectionWriter.OutputClass(sourceCodeContext);
            ServiceAddressElementWriter.OutputClass(sourceCodeContext);
            ApiKeySecurityDtoWriter.OutputClass(sourceCodeContext);
            LoggerWriter.OutputClass(sourceCodeContext);
            EncryptionWriter.OutputClass(sourceCodeContext);

            // The gRPC marker interface is written only when the service context asks for gRPC
            // exposure, and otherwise no IRenravelGrpcService file is produced at all.
            if (sourceCodeContext.ServiceContext.RequiresGrpcExposureSupport)
            {
                // Checked on the same context only after all the unconditional writers have
                // finished.
                BaseRenravelGrpcServiceWriter.OutputClass(sourceCodeContext);
            }
        }
    }
}
