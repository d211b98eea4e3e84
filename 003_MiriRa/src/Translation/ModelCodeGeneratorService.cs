/*
 * Writes generated source for one model definition to a file. GenerateToFile picks a code
 * generator by the model's ModelType, creates it through ServiceFactory, casts the definition to
 * the interface that generator expects, and writes the result through the file system service
 * given to the constructor. No file is written when the generated code is empty. Any failure,
 * including a failed guard, is logged with the file name and model and then rethrown.
 */
namespace MiriRa.Translation
{
    using System;
    using System.Runtime.CompilerServices;

    using Renravel.Common;
    using Renravel.Common.ServiceLocation;
    using Renravel.Common.Utility;
    using MiriRa.BoundedContext;
    using MiriRa.Common;
    using MiriRa.DataTransfer;
    using MiriRa.Entity;
    using MiriRa.ExternalService;
    using MiriRa.Process;
    using MiriRa.QueryService;
    using MiriRa.View;
    using MiriRa.WebService;

    /// <summary>
    /// Defines the service for generating code for Configuration
    /// </summary>
    public class ModelCodeGeneratorService : IModelCodeGeneratorService
    {
        /// <summary>
        /// The file system access service
        /// </summary>
        private readonly IFileSystemAccessService fileSystemAccessService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelCodeGeneratorService" /> class.
        /// </summary>
        /// <param name="fileSystemAccessService">The file system access service.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ModelCodeGeneratorService(IFileSystemAccessService fileSystemAccessService)
        {
            // Kept as given and used for the final write, so the writer is whatever the
            // constructing code supplies.
            this.fileSystemAccessService = fileSystemAccessService;
        }

        /// <summary>
        /// Generates the specified code to the given file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="modelDefinition">The model definition.</param>
        /// <param name="operatingContext"> The operatingCOntext</param>
        /// <param name="modelGenerationFlags"> THe odel Generation Flags, such as debug</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GenerateToFile(string fileName, IModelDefinition modelDefinition, IOperatingContext operatingContext, ModelGenerationFlag modelGenerationFlags = ModelGenerationFlag.None)
        {
            try
            {
                Guard.EmptyArgument(fileName, nameof(fileName));
                // Both guards sit inside the try, so an empty file name or null model is logged
                // like any other failure before it propagates.
                Guard.NullArgument(modelDefinition, nameof(modelDefinition));

                // Starting empty means a case that produces nothing, such as a skipped corrective
                // process, falls through to the emptiness check and writes no file.
                var code = string.Empty;

                // Use Service Factory to create each time as the code generator is a Singleton, so if we reference the instance we get the first one we use in session
                switch (modelDefinition.ModelType)
                {
                    case ModelType.Process:
                        // Each case casts to the definition interface matching its ModelType, so a
                        // definition whose type flag and runtime type disagree throws an
                        // InvalidCastException that the catch logs and rethrows.
                        var processDefinition = (IProcessDefinition)modelDefinition;

                        // We exclude generating files for Corrective Processes as it is not used
                        if (!processDefinition.Classification.IsCorrectiveProcess())
                        {
                            var processCodeGenerator = ServiceFactory.Current.Create<IProcessCodeGenerator>();
                            // Only the process generator receives modelGenerationFlags, and every
                            // other generator is called with the definition and operating context
                            // alone, so the flags have no effect on them.
                            code = processCodeGenerator.Generate(processDefinition, modelGenerationFlags, operatingContext);
                        }

                        break;

                    // The remaining cases follow the same shape: create a generator, cast the
                    // definition and generate with the operating context.
                    case ModelType.Entity:
                        var entityCodeGenerator = ServiceFactory.Current.Create<IEntityCodeGenerator>();
                        code = entityCodeGenerator.Generate((IEntityDefinition)modelDefinition, operatingContext);
                        break;

                    case ModelType.SoapServiceProcess:
                        var soapServiceCodeGenerator = ServiceFactory.Current.Create<ISoapServiceProcessCodeGenerator>();
                        code = soapServiceCodeGenerator.Generate((ISoapServiceProcessDefinition)modelDefinition, operatingContext);
                        break;

                    case ModelType.RestServiceProcess:
                        var restServiceCodeGenerator = ServiceFactory.Current.Create<IRestServiceProcessCodeGenerator>();
                        code = restServiceCodeGenerator.Generate((IRestServiceProcessDefinition)modelDefinition, operatingContext);
                        break;

                    case ModelType.GrpcServiceProcess:
                        var grpcServiceCodeGenerator = ServiceFactory.Current.Create<IGrpcServiceProcessCodeGenerator>();
                        code = grpcServiceCodeGenerator.Generate((IGrpcServiceProcessDefinition)modelDefinition, operatingContext);
                        break;

                    case ModelType.ExternalProcess:
                        var externalProcessCodeGenerator = ServiceFactory.Current.Create<IExternalProcessCodeGenerator>();
                        code = externalProcessCodeGenerator.Generate((IExternalProcessDefinition)modelDefinition, operatingContext);
                        break;

                    case ModelType.ViewElement:
                        var viewElementCodeGenerator = ServiceFactory.Current.Create<IViewElementCodeGenerator>();
                        code = viewElementCodeGenerator.Generate((IViewElementDefinition)modelDefinition, operatingContext);
                        break;

                    case ModelType.ViewElementPack:
                        var viewElementPackCodeGenerator = ServiceFactory.Current.Create<IViewElementPackCodeGenerator>();
                        code = viewElementPackCodeGenerator.Generate((IViewElementPackDefinition)modelDefinition, operatingContext);
                        break;

                    case ModelType.View:
                        var viewCodeGenerator = ServiceFactory.Current.Create<IViewCodeGenerator>();
                        code = viewCodeGenerator.Generate((IViewDefinition)modelDefinition, operatingContext);
                        break;

                    case ModelType.QueryService:
                        var queryServiceCodeGenerator = ServiceFactory.Current.Create<IQueryServiceCodeGenerator>();
                        code = queryServiceCodeGenerator.Generate((IQueryServiceDefinition)modelDefinition, operatingContext);
                        break;
                    case ModelType.DataTransfer:
                        var dataTransferCodeGenerator = ServiceFactory.Current.Create<IDataTransferCodeGenerator>();
                        code = dataTransferCodeGenerator.Generate((IDataTransferDefinition)modelDefinition, operatingContext);
                        break;

                    default:
                        // Any ModelType not listed above, for example ExternalService, ends here
                        // and is then logged and rethrown by the catch.
                        throw new ArgumentOutOfRangeException();
                }

                // Example: a corrective process leaves code as string.Empty, so IsNotEmpty is
                // false and nothing is written to fileName.
                if (code.IsNotEmpty())
                {
                    this.fileSystemAccessService.WriteFile(fileName, code, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "generating file [{0}] for entity [{1}]", fileName, modelDefinition);
                // Rethrowing with a bare throw keeps the original exception and stack trace for
                // the caller.
                throw;
            }
        }
    }
}
