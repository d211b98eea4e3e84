/*
 * Drives a whole project build. The constructor reads project settings, identity-token wiring and
 * entity classifications from the definition services. The public Build, BuildTest, BuildDatabase
 * and BuildPreview methods then run a chain of stages. A full build prepares a build folder and a
 * RenravelBuild description, generates IL, turns that IL into C# library code, builds the project
 * binary and, for implementation projects, deploys each implementation library's website. When
 * entity, process and view generation are all off and a previous build exists, output is copied
 * from that build instead. Progress goes out through RenravelBuildEvent, using the stage fields
 * shared by the stage helpers, and failures go out through RenravelErrorEvent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Renravel.Build.ErrorLogging;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Utility;
using MiriRa.Build;
using MiriRa.Configuration;
using MiriRa.Deployment;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Project;
using MiriRa.Utility;
using MiriRa.View.Preview;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Entity.Gateway;
using VelroLor.Grammar.Process.Gateway;
using VelroLor.Grammar.Common.Configuration;
using VelroLor.Grammar.View.Gateway;
using VelroLor.Grammar.DataTransfer.Gateway;
using VelroLor.Grammar.ServiceProcess.Gateway;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Framework;
using Microsoft.Win32;
using MiriRa.BoundedContext;
using MiriRa.DataTransfer;
using MiriRa.Process;
using MiriRa.QueryService;
using MiriRa.TypeDefinition;
using MiriRa.View;
using MiriRa.Debugging;
using MiriRa.WebService;
using ProjectGeneration;

namespace Renravel.Build
{
    public partial class RenravelProject
    {
        /// <summary>
        /// Folder of the build in progress, set by PrepareBuild. FinishBuild stores only its last
        /// path segment. BuildPreview never sets it.
        /// </summary>
        private string _buildFolder;
        /// <summary>
        /// Stage most recently opened by BeginBuildStage. Progress events and stage-end events are
        /// tagged with it, so they belong after the matching BeginBuildStage call.
        /// </summary>
        private RenravelBuildStage _currentBuildStage;
        /// <summary>
        /// Folder of the previous build, used as a copy source. PrepareBuild sets it to an empty
        /// string when there is none and checks its Length to decide whether to describe a last
        /// build.
        /// </summary>
        private string _lastBuildFolder;
        /// <summary>
        /// Environment.TickCount value taken when a stage begins. End events subtract it from the
        /// current tick count, so a stage begun at tick 1000 and ended at tick 3500 reports 2500
        /// milliseconds.
        /// </summary>
        private int _stageStart;
        #region projectEvent

        /// <summary>
        /// Qualified names of entities that have events, computed once in the constructor and
        /// passed to the parser as part of the entity classification.
        /// </summary>
        public List<string> EventEntities { get; set; }
        /// <summary>
        /// Filled from the qualified names of query service definitions, not from entity
        /// definitions, and passed to the parser as the read-only classification.
        /// </summary>
        public List<string> ReadOnlyEntities { get; set; }
        /// <summary>
        /// Starts as the IL output names of the view process list input types. PrepareBuild
        /// replaces it with the FilterUiEntities result on every build, so a second build on the
        /// same instance filters the already filtered list.
        /// </summary>
        public List<string> UiEntities { get; set; }

        #endregion
        #region properties

        /// <summary>
        /// Carries stage Begin, Information and End notifications. Nothing is raised when no
        /// handler is attached.
        /// </summary>
        public event EventHandler<RenravelBuildEventArgs> RenravelBuildEvent;
        /// <summary>
        /// Carries compilation, IL translation and unexpected exception details, one event per
        /// error.
        /// </summary>
        public event EventHandler<RenravelErrorEventArgs> RenravelErrorEvent;
        public string Folder { get; set; }
        public string Name { get; set; }
        public string Id { get; set; }
        public string Group { get; set; }
        /// <summary>
        /// Default deployment environment, fetched once at construction. ComputeCSharpLibrary
        /// treats a null value as single sign-on disabled, and the value is also handed to the C#
        /// project settings.
        /// </summary>
        public DeploymentEnvironment DeploymentEnvironment { get; set; }
        public string ProjectEncryptionKey { get; set; }
        /// <summary>
        /// String form of the project's type. Later code compares it with "Implementation" to
        /// decide on web output and website deployment.
        /// </summary>
        public string ProjectType { get; set; }
        public IOperatingContext ProjectContext { get; set; }
        public List<RenravelLibrary> RenravelLibraries { get; set; }
        public bool IsDatabaseEnabled { get; set; }
        public bool IsViewElementLevelSecurityEnabled { get; set; }
        public bool UsesAuthorization { get; set; }
        public bool UsesBatchProcessing { get; set; }
        /// <summary>
        /// The Identity fields below are filled by the constructor from the identity token setting.
        /// Each one stays null when its model, property or behavior cannot be found, and they are
        /// passed unchanged into IdentityTokenSettings by ComputeCSharpLibrary.
        /// </summary>
        public string IdentityModel { get; set; }
        public string IdentityModelType { get; set; }
        public string IdentityIdentifierProperty { get; set; }
        public string IdentityIdentifierPropertyType { get; set; }
        public string IdentityLoadIdentifierBehavior { get; set; }
        public string IdentityLoadSystemIdentifierBehavior { get; set; }
        public string IdentityLoadIdentifierInput { get; set; }
        public string IdentityLoadSystemIdentifierInput { get; set; }
        public string IdentityLoadIdentifierOutput { get; set; }
        public string IdentityLoadSystemIdentifierOutput { get; set; }
        public string IdentityUsernameProperty { get; set; }
        public string IdentityLoadUsernameBehavior { get; set; }
        public string IdentityLoadUsernameInput { get; set; }
        public string IdentityLoadUsernameOutput { get; set; }
        public string IdenityGetSecurityGroupsBehavior { get; set; }
        public string IdentityGetSecurityGroupsInput { get; set; }
        public string IdentityGetSecurityGroupsOutput { get; set; }
        /// <summary>
        /// True only for entity identity models that resolve to the entity named "User"; set in the
        /// constructor.
        /// </summary>
        public bool IsDefaultUser { get; set; }
        #endregion

        /// <summary>
        /// Reads every project-level value once. Libraries, identity wiring and entity lists
        /// reflect the definitions as they are at construction, and only UiEntities is rewritten
        /// later by PrepareBuild.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RenravelProject(string projectFolder, IProjectDefinition projectDefinition)
        {
            Folder = projectFolder;
            Name = projectDefinition.Name;
            Id = projectDefinition.Id.Value;
            Group = projectDefinition.Group;
            DeploymentEnvironment = DeploymentEnvironmentService.Current.RetrieveDefaultEnvironment();
            ProjectEncryptionKey = projectDefinition.ProjectEncryptionKey;
            ProjectContext = projectDefinition.Context;
            // Convert.ToString on the project type gives its name, which is the text later
            // compared with "Implementation".
            ProjectType = Convert.ToString(projectDefinition.ProjectType);
            UsesAuthorization = projectDefinition.UsesAuthorization;
            UsesBatchProcessing = projectDefinition.UsesBatchProcessing;
            IsDatabaseEnabled = projectDefinition.IsDatabaseEnabled;
            IsViewElementLevelSecurityEnabled = projectDefinition.IsViewElementLevelSecurityEnabled;
            // Both lists are queried against ProjectContext, the context taken from the definition
            // just above, so they must be read after it is set.
            EventEntities = GetEventEntities();
            ReadOnlyEntities = GetReadOnlyEntities();
            // Each view process list input type is turned into its IL output name within the
            // project context. FilterUiEntities may still replace these names before the parser
            // sees them.
            UiEntities = ProcessDefinitionService.Current.FindViewProcessListInputTypes().Select(typeDefinition => typeDefinition.FinalQualifiedNameForILOutput(ProjectContext)).ToList();

            // The identity type and model id come from ProjectDefinition.Current, while the
            // property and behavior ids further down come from the projectDefinition argument, so
            // both need to describe the same project.
            IdentityModelType = Convert.ToString(ProjectDefinition.Current.IdentityTokenSetting.Type);
            IPropertiesProviderModelDefinition modelDefinition;
            // For entity identity models the project records whether the chosen model is the
            // built-in "User" entity; a model or "User" entity that cannot be found gives false.
            if (ProjectDefinition.Current.IdentityTokenSetting.Type == MiriRa.Project.IdentityType.Entity)
            {
                modelDefinition = EntityDefinitionService.Current.FindById(ProjectDefinition.Current.IdentityTokenSetting.ModelDefinitionId);
                IsDefaultUser = modelDefinition != null && EntityDefinitionService.Current.FindByName("User", ProjectContext)?.Id == modelDefinition.Id;
            }
            else
            {
                // Any non-entity identity type is resolved as a data transfer definition, and
                // IsDefaultUser keeps its default false.
                modelDefinition = DataTransferDefinitionService.Current.FindById(ProjectDefinition.Current.IdentityTokenSetting.ModelDefinitionId);
            }
            if (modelDefinition != null)
            {
                // The model's type definition is swapped for its replacement in the project
                // context, so IdentityModel names the type that takes its place when one exists.
                var typeDefinition = TypeDefinitionService.Current.FindById(modelDefinition.Id).FindReplacementType(ProjectContext);
                IdentityModel = typeDefinition.QualifiedName;
                if (projectDefinition.IdentityTokenSetting.IdentifierPropertyId != null)
                {
                    // The "[Identifier]" marker selects the built-in Id with type "Integer"
                    // without looking at the model's properties.
                    if (projectDefinition.IdentityTokenSetting.IdentifierPropertyId.Value == "[Identifier]")
                    {
                        IdentityIdentifierProperty = "Id";
                        IdentityIdentifierPropertyType = "Integer";
                    }
                    else
                    {
                        // Any other id is matched against the model's properties. When nothing
                        // matches, both the identifier property and its type stay null.
                        var identifierProperty = modelDefinition.Properties.FirstOrDefault(property => property.Id == projectDefinition.IdentityTokenSetting.IdentifierPropertyId);
                        if (identifierProperty != null)
                        {
                            IdentityIdentifierProperty = identifierProperty.Name;
                            var propertyDataType = TypeDefinitionService.Current.FindById(identifierProperty.PropertyTypeId);
                            IdentityIdentifierPropertyType = propertyDataType.Name;
                        }
                        
                    }
                }

                // A username property id that matches no property leaves IdentityUsernameProperty
                // null.
                var usernameProperty = modelDefinition.Properties.FirstOrDefault(property => property.Id == projectDefinition.IdentityTokenSetting.UsernamePropertyId);
                if (usernameProperty != null)
                {
                    IdentityUsernameProperty = usernameProperty.Name;
                }

                // Each behavior lookup follows the same pattern. The behavior name is its process
                // definition name, the input is the first input variable's member name, and the
                // output is the first output variable that IsRequestOutput accepts. For example,
                // outputs listed as a ValidationResult list followed by a model variable give the
                // model variable's member name.
                var loadIdentifierBehavior = modelDefinition.ProcessProperties.FirstOrDefault(property => property.Id == projectDefinition.IdentityTokenSetting.LoadIdentifierBehaviorId);
                if (loadIdentifierBehavior != null)
                {
                    IdentityLoadIdentifierBehavior = loadIdentifierBehavior.ProcessDefinition.Name;
                    var input = loadIdentifierBehavior.ProcessDefinition.RetrieveInputVariables().FirstOrDefault();
                    if (input != null)
                    {
                        IdentityLoadIdentifierInput = input.MemberName;
                    }

                    var output = loadIdentifierBehavior.ProcessDefinition.RetrieveOutputVariables().Where(i => IsRequestOutput(i)).FirstOrDefault();
                    if (output != null)
                    {
                        IdentityLoadIdentifierOutput = output.MemberName;
                    }
                }

                // Same pattern for the system-identifier load behavior.
                var loadSystemBehavior = modelDefinition.ProcessProperties.FirstOrDefault(property => property.Id == projectDefinition.IdentityTokenSetting.LoadSystemIdentifierBehaviorId);
                if (loadSystemBehavior != null)
                {
                    IdentityLoadSystemIdentifierBehavior = loadSystemBehavior.ProcessDefinition.Name;
                    var input = loadSystemBehavior.ProcessDefinition.RetrieveInputVariables().FirstOrDefault();
                    if (input != null)
                    {
                        IdentityLoadSystemIdentifierInput = input.MemberName;
                    }

                    var output = loadSystemBehavior.ProcessDefinition.RetrieveOutputVariables().Where(i => IsRequestOutput(i)).FirstOrDefault();
                    if (output != null)
                    {
                        IdentityLoadSystemIdentifierOutput = output.MemberName;
                    }
                }

                // Same pattern for the load-by-username behavior.
                var loadUsernameBehavior = modelDefinition.ProcessProperties.FirstOrDefault(property => property.Id == projectDefinition.IdentityTokenSetting.LoadUsernameBehaviorId);
                if (loadUsernameBehavior != null)
                {
                    IdentityLoadUsernameBehavior = loadUsernameBehavior.ProcessDefinition.Name;
                    var input = loadUsernameBehavior.ProcessDefinition.RetrieveInputVariables().FirstOrDefault();
                    if (input != null)
                    {
                        IdentityLoadUsernameInput = input.MemberName;
                    }

                    var output = loadUsernameBehavior.ProcessDefinition.RetrieveOutputVariables().Where(i => IsRequestOutput(i)).FirstOrDefault();
                    if (output != null)
                    {
                        IdentityLoadUsernameOutput = output.MemberName;
                    }
                }

                // Same pattern for the security-groups behavior. The result is stored in the
                // property spelled IdenityGetSecurityGroupsBehavior.
                var securityGroupsBehavior = modelDefinition.ProcessProperties.FirstOrDefault(property => property.Id == projectDefinition.IdentityTokenSetting.GetSecurityGroupsBehaviorId);
                if (securityGroupsBehavior != null)
                {
                    IdenityGetSecurityGroupsBehavior = securityGroupsBehavior.ProcessDefinition.Name;
                    var input = securityGroupsBehavior.ProcessDefinition.RetrieveInputVariables().FirstOrDefault();
                    if (input != null)
                    {
                        IdentityGetSecurityGroupsInput = input.MemberName;
                    }

                    var output = securityGroupsBehavior.ProcessDefinition.RetrieveOutputVariables().Where(i => IsRequestOutput(i)).FirstOrDefault();
                    if (output != null)
                    {
                        IdentityGetSecurityGroupsOutput = output.MemberName;
                    }
                }
            }
            
            // Only libraries without a parent get a RenravelLibrary here, in the order the
            // definition lists them. Each receives its folder from FileSystemPathService and a
            // reference to this project.
            RenravelLibraries = new List<RenravelLibrary>();
            var rootLibraries = projectDefinition.Libraries.Where(library => library.ParentLibrary == null);
            foreach (var library in rootLibraries)
            {
                var libraryFolder = FileSystemPathService.Current.GetLibraryPath(projectDefinition, library);
                var renravelLibrary = new RenravelLibrary(library, libraryFolder, this);
                RenravelLibraries.Add(renravelLibrary);
            }
        }

        /// <summary>
        /// Returns true when the variable's data type is not compatible with a list of
        /// ValidationResult under the create-invocation, read-invocation and service
        /// classifications. The behavior lookups use this to skip validation-result outputs.
        /// </summary>
        private bool IsRequestOutput(IVariableDefinition variable)
        {   
            var listType = new ListTypeDefinition(TypeDefinitionService.Current.FindByName("ValidationResult", ProjectContext));
            return !TypeDefinitionService.Current.AreDataTypesCompatible(variable.DataType, listType, ProjectContext,
                                                               ProcessClassificationType.CreateInvocationProcess | ProcessClassificationType.ReadInvocationProcess | ProcessClassificationType.Service);
        }

        #region methods

        /// <summary>
        /// Full build with deployment. IL generation, C# generation and deployment each run only
        /// when the step before succeeded, and debugger use is suspended for the duration.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Build()
        {

            try
            {
                // The debugger flag is captured before being cleared so it can be restored and a
                // new session started once the build succeeds.
                var startDebugger = Settings.Current.UserSettings.IsDebuggerEnabled;
                
                Settings.Current.UserSettings.IsDebuggerEnabled = false;
                // Worker-attached debug sessions are shut down before building. A null
                // CurrentSession skips this entirely.
                if (DebuggerControlService.CurrentSession != null)
                {
                    if (DebuggerControlService.CurrentSession.IsAttachedToWorker)
                        DebuggerControlService.Current.ShutdownDebugSessions();
                }

                RaiseBuildStageEvent(RenravelBuildStage.Start, "Start Build");

                // For "Build" the output goes under BuildPath\Build\Group\Name\ in a new
                // timestamped folder.
                var renravelBuild = PrepareBuild("Build");
                bool buildComplete = BuildIl(renravelBuild);
                if (buildComplete)
                {
                    buildComplete = CommenceCommonBuild(renravelBuild);
                }

                // Only implementation projects deploy websites; other project types stop after the
                // C# project is built.
                if (buildComplete && ProjectType == "Implementation")
                {
                    buildComplete = DeployWebsites(renravelBuild);
                }

                // The outcome is written to user settings whether or not the build succeeded. The
                // following Complete event always says "Build Completed", so the return value is
                // what carries success.
                FinishBuild(buildComplete);
                RaiseBuildStageEvent(RenravelBuildStage.Complete, "Build Completed");

                // On the exception path this block is not reached, so the debugger setting stays
                // disabled.
                if (startDebugger)
                {
                    Settings.Current.UserSettings.IsDebuggerEnabled = true;
                    DebuggerControlService.Current.StartNewSession(MiriRa.Configuration.Settings.Current.UserSettings.DebuggingPort);
                }

                return buildComplete;
            }
            catch (Exception exception)
            {
                // Any exception at any stage is recorded as a failed build, reported through
                // RenravelErrorEvent, and then closed with a Complete event saying "Build
                // Errored".
                FinishBuild(false);
                RaiseExceptionEvent(exception);
                RaiseBuildStageEvent(RenravelBuildStage.Complete, "Build Errored");
                return false;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Unit-test build. It follows the same IL and C# chain as Build, but it does not touch the
        /// debugger or deploy websites, and PrepareBuild rotates fixed Current and Previous
        /// folders.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool BuildTest()
        {
            try
            {
                RaiseBuildStageEvent(RenravelBuildStage.Start, "Start Build");

                var renravelBuild = PrepareBuild("Test");
                var buildComplete = BuildIl(renravelBuild);
                if (buildComplete)
                {
                    buildComplete = CommenceCommonBuild(renravelBuild);
                }

                FinishBuild(buildComplete);
                RaiseBuildStageEvent(RenravelBuildStage.Complete, "Build Completed");
                return buildComplete;
            }
            catch (Exception exception)
            {
                FinishBuild(false);
                RaiseExceptionEvent(exception);
                RaiseBuildStageEvent(RenravelBuildStage.Complete, "Build Errored");
                return false;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Builds preview content for a single view element container. It skips IL generation and
        /// FinishBuild and records its own status through SetPreviewBuildCompletedStatus, which is
        /// set on both the success and the exception path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool BuildPreview(IViewElementContainerDefinition viewElementContainerDefinition, string previewIdentityToken)
        {
            try
            {
                RaiseBuildStageEvent(RenravelBuildStage.Start, "Start PreviewJson Build");
                var buildComplete = GeneratePreviewContent(viewElementContainerDefinition, previewIdentityToken);
                RaiseBuildStageEvent(RenravelBuildStage.Complete, "PreviewJson Build Completed");
                Settings.Current.UserSettings.SetPreviewBuildCompletedStatus(buildComplete);
                return buildComplete;
            }
            catch (Exception exception)
            {
                Settings.Current.UserSettings.SetPreviewBuildCompletedStatus(false);
                RaiseExceptionEvent(exception);
                RaiseBuildStageEvent(RenravelBuildStage.Complete, "PreviewJson Build Error");
                return false;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Same chain as BuildTest, but with "Database" as the build type. The output goes to a new
        /// timestamped folder, and the regular build context is used instead of the test build
        /// context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool BuildDatabase()
        {
            try
            {
                RaiseBuildStageEvent(RenravelBuildStage.Start, "Start Build");

                var renravelBuild = PrepareBuild("Database");
                var buildComplete = BuildIl(renravelBuild);
                if (buildComplete)
                {
                    buildComplete = CommenceCommonBuild(renravelBuild);
                }

                FinishBuild(buildComplete);
                RaiseBuildStageEvent(RenravelBuildStage.Complete, "Build Completed");
                return buildComplete;
            }
            catch (Exception exception)
            {
                FinishBuild(false);
                RaiseExceptionEvent(exception);
                RaiseBuildStageEvent(RenravelBuildStage.Complete, "Build Errored");
                return false;
            }
            finally
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RaiseErrorEvent(RenravelCompilationErrorEventArgs eventArgs)
        {
            var renravelErrorDetail =
                new RenravelErrorDetail()
                {
                    Category = eventArgs.Category,
                    Column = eventArgs.Column + 1,
                    IlItem = eventArgs.ComponentDisplay,
                    LibraryName = eventArgs.LibraryName,
                    Line = eventArgs.Line + 1,
                    Message = eventArgs.Message,
                    Comment = eventArgs.Description,
                    ModelDefinition = eventArgs.ModelDefinition
                };
            OnRenravelErrorEvent(new RenravelErrorEventArgs(renravelErrorDetail));
        }

        /// <summary>
        /// Copies each external reference's binary, and then each of its dependencies, into the
        /// external reference output subfolder of the given folder. ComputeCSharpProject passes the
        /// Resources folder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void CopyExternalReferences(string renravelBuildLibraryFolder, IList<IExternalReferenceDefinition> externalReferenceDefinitions)
        {
            if (externalReferenceDefinitions.IsNotEmpty())
            {
                var outputFolder = Path.Combine(renravelBuildLibraryFolder, Settings.Current.ExternalReferenceBinaryOutputDirectoryName);
                foreach (var externalReferenceDefinition in externalReferenceDefinitions)
                {
                    var persistencePath = externalReferenceDefinition.Reference.PersistencePathDetails.GetPersistencePath();
                    FileSystemAccessService.Current.CopyFile(persistencePath, outputFolder);
                    if (externalReferenceDefinition.Dependencies.Any())
                    {
                        foreach (var externalReferenceDependency in externalReferenceDefinition.Dependencies)
                        {
                            var dependencyPersistencePath = externalReferenceDependency.Reference.PersistencePathDetails.GetPersistencePath();
                            FileSystemAccessService.Current.CopyFile(dependencyPersistencePath, outputFolder);
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnRenravelBuildEvent(RenravelBuildEventArgs eventArgs)
        {
            // The handler is copied to a local first so that a handler removed between the null
            // check and the call cannot cause a null invocation.
            var handler = RenravelBuildEvent;
            if (handler != null) handler(this, eventArgs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnRenravelErrorEvent(RenravelErrorEventArgs eventArgs)
        {
            // Uses the same local-copy pattern as OnRenravelBuildEvent for the error event.
            var handler = RenravelErrorEvent;
            if (handler != null) handler(this, eventArgs);
        }

        /// <summary>
        /// Method-group helper used by RetrieveServiceEntities to turn entity definitions into
        /// normalized qualified names.
        /// </summary>
        private static string ExtractNormalizedEntityQualifiedName(IEntityDefinition entityDefinition)
        {
            return entityDefinition.NormalizedQualifiedName();
        }

        private static string ExtractDataTransferDefinitionLocalizedQualifiedName(IDataTransferDefinition dataTransferDefinition)
        {
            return dataTransferDefinition.LocalizedQualifiedName;
        }

        /// <summary>
        /// Asks BuildService which entities have events in the project context and keeps their
        /// qualified names.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<string> GetEventEntities()
        {
            return BuildService.Current.DetermineEntitiesHavingEvents(ProjectContext).Select(e => e.QualifiedName).ToList();
        }

        /// <summary>
        /// Gives an empty list when the context has no query service definitions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<string> GetReadOnlyEntities()
        {
            List<string> queryServices = new List<string>();
            
            foreach (IQueryServiceDefinition queryServiceDefinition in QueryServiceDefinitionService.Current.RetrieveDefinitions(ProjectContext))
            {
                queryServices.Add(queryServiceDefinition.QualifiedName);
            }

            return queryServices;
        }

        /// <summary>
        /// The preview timestamp in user settings is updated only when content generation succeeds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GeneratePreviewContent(IViewElementContainerDefinition viewElementContainerDefinition, string identityToken)
        {
            RenravelBuild renravelBuild = PrepareBuildForPreviewJson(viewElementContainerDefinition, identityToken);
            var outcome = GeneratePreviewContentFiles(renravelBuild, viewElementContainerDefinition);
            if (outcome)
            {
                Settings.Current.UserSettings.SetPreviewBuildTimestamp();
            }
            return outcome;
        }

        /// <summary>
        /// Reports an unexpected exception with its Source as the category. No library, line or
        /// column is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseExceptionEvent(Exception exception)
        {
            var renravelErrorDetail = new RenravelErrorDetail()
            {
                Category = exception.Source,
                Message = exception.Message,
                Exception = exception
            };
            OnRenravelErrorEvent(new RenravelErrorEventArgs(renravelErrorDetail));
        }

        /// <summary>
        /// Maps each UI entity name to the name of the matching entity in the first library whose
        /// type is Library, following any replacement entity in the given context. For example,
        /// "Shop.Sales.Customer" is looked up by "Customer". A null list gives null, and when no
        /// such library exists the list is returned unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<string> FilterUiEntities(List<string> uiEntities, IBuildContext projectContext)
        {
            if (uiEntities == null) return null;
            var xVCoreLibrary = LibraryDefinitionService.Current.RetrieveLibraries().FirstOrDefault(library => library.LibraryType == Renravel.Dal.Interface.DataCarrier.Project.LibraryType.Library);
            if (xVCoreLibrary == null) return uiEntities;

            var filteredEntities = new List<string>();
            foreach (var sourceEntity in uiEntities)
            {
                // Only the text after the last dot is compared, so a name without dots is used
                // whole.
                var shortEntityName = sourceEntity.Split('.').Last();
                // When the standard library has no entity with that short name, the name passes
                // through unchanged.
                var xvCoreEntity = xVCoreLibrary.EntityDefinitions.FirstOrDefault(entity => entity.Name == shortEntityName)?.FindReplacementEntity(projectContext);
                filteredEntities.Add(xvCoreEntity?.LocalizedQualifiedName ?? sourceEntity);
            }

            return filteredEntities;

        }

        /// <summary>
        /// Chooses the output folder and the previous build folder for the given type, creates the
        /// output folder and returns the build description that the rest of the chain fills and
        /// reads. The type string also selects the build context and whether this is a unit-test
        /// build.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RenravelBuild PrepareBuild(string type)
        {
            _buildFolder = Settings.Current.BuildPath;
            // Builds the common root BuildPath\type\Group\Name, for example
            // BuildPath\Test\Group\Name for a test build.
            _buildFolder = Path.Combine(_buildFolder, type, Group, Name);
            _lastBuildFolder = _buildFolder;

            // Test builds keep exactly two folders, Name-Current and Name-Previous. An existing
            // Current folder becomes Previous, and when there is no Current folder there is no
            // last build.
            if (type.Equals("Test"))
            {
                _buildFolder = Path.Combine(_buildFolder, Name + "-Current");
                _lastBuildFolder = Path.Combine(_lastBuildFolder, Name + "-Previous");

                if (FileSystemAccessService.Current.DirectoryExists(_buildFolder))
                {
                    if (FileSystemAccessService.Current.DirectoryExists(_lastBuildFolder))
                    {
                        FileSystemAccessService.Current.RemoveDirectory(_lastBuildFolder);
                    }
                    // Directory.Move fails when the destination already exists, which is why an
                    // older Previous folder is removed first.
                    Directory.Move(_buildFolder, _lastBuildFolder);
                }
                else
                {
                    _lastBuildFolder = String.Empty;
                }
            }
            else
            {
                // Other build types get a new folder named "B" followed by the fourteen-digit UTC
                // time. The previous build is the most recently written subfolder under
                // Group\Name, chosen before the new folder is created so it cannot pick itself.
                _buildFolder = Path.Combine(_buildFolder, "B" + DateTime.UtcNow.ToString(@"yyyyMMddHHmmss"));
                if (Directory.Exists(_lastBuildFolder))
                {
                    var lastBuildDirectory = new DirectoryInfo(_lastBuildFolder).GetDirectories()
                        .OrderByDescending(d => d.LastWriteTimeUtc)
                        .FirstOrDefault();
                        
                    if (lastBuildDirectory != null){
                        _lastBuildFolder = lastBuildDirectory.FullName;
                    }
                    else {
                        _lastBuildFolder = String.Empty;    
                    }
                }
                else
                {
                    _lastBuildFolder = string.Empty;
                }
            }

            // Creates the new output folder. For test builds this is a fresh Name-Current folder,
            // because the old one was moved away above.
            Directory.CreateDirectory(_buildFolder);

            // The last build repeats the standard folder layout but has no last build or build
            // option of its own, so the chain of earlier builds is only one deep.
            RenravelBuild lastBuild = null;
            if (_lastBuildFolder.Length > 0)
            {
                var lastBuildFolder = _lastBuildFolder;
                lastBuild = new RenravelBuild()
                {
                    BuildFolder = lastBuildFolder,
                    IlFolder = Path.Combine(lastBuildFolder, "IL"),
                    CSharpFolder = Path.Combine(lastBuildFolder, "CSharp"),
                    CSharpLibraryFolder = Path.Combine(lastBuildFolder, "CSharp", "Library"),
                    CSharpWebFolder = Path.Combine(lastBuildFolder, "CSharp", "Web"),
                    ResourcesFolder = Path.Combine(lastBuildFolder, "CSharp", "Library", "Resources"),
                    LastGraphitBuild = null,
                    BuildOption = null
                };
            }
            // Test builds use the project's test build context; every other type uses the regular
            // build context.
            var projectBuildContext = type.Equals("Test") ? ProjectDefinition.Current.TestBuildContext : ProjectDefinition.Current.BuildContext;
            // The build option, including which of entities, processes and views are regenerated,
            // is decided with the last build description available. The later stages read it
            // throughout.
            var buildOption = PrepareBuildOption(lastBuild, type, projectBuildContext);

            // Layout of the new build: IL, CSharp, CSharp\Library, CSharp\Web and
            // CSharp\Library\Resources under the build folder.
            var renravelBuild = new RenravelBuild()
            {
                BuildFolder = _buildFolder,
                IlFolder = Path.Combine(_buildFolder, "IL"),
                CSharpFolder = Path.Combine(_buildFolder, "CSharp"),
                CSharpLibraryFolder = Path.Combine(_buildFolder, "CSharp", "Library"),
                CSharpWebFolder = Path.Combine(_buildFolder, "CSharp", "Web"),
                ResourcesFolder = Path.Combine(_buildFolder, "CSharp", "Library", "Resources"),
                LastGraphitBuild = lastBuild,
                IsUnitTestBuild = type.Equals("Test"),
                BuildOption = buildOption,
                ProjectBuildContext = projectBuildContext
            };
            // Service parameter models are resolved in the build context chosen above, not in the
            // constructor's project context.
            renravelBuild.ServiceModels = RetrieveServiceEntities(renravelBuild.ProjectBuildContext);
            // UiEntities is re-filtered against this build's context just before the parser
            // settings read it.
            UiEntities = FilterUiEntities(UiEntities, renravelBuild.ProjectBuildContext);
            return renravelBuild;
        }

        /// <summary>
        /// Normalized qualified names of the models that BuildService finds used as service
        /// parameters in the given context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<string> RetrieveServiceEntities(IOperatingContext projectContext)
        {
            var models = BuildService.Current.DetermineServiceParameterModels(projectContext);
            return models.Select(ExtractNormalizedEntityQualifiedName).ToList();
        }

        /// <summary>
        /// Describes a view-only build into the preview folder for the identity token. All C#
        /// folders collapse onto that folder, with Resources below it, and there is no IL folder
        /// and no last build.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RenravelBuild PrepareBuildForPreviewJson(IViewElementContainerDefinition viewElementContainer, string identityToken)
        {
            var buildOption = new BuildOption { BuildView = true };

            string buildFolder = MiriRa.Project.ProjectDefinition.Current.GetPreviewViewBuildPath(identityToken);

            // Earlier preview content for this container and token is cleaned up before the folder
            // is created again.
            if (Directory.Exists(buildFolder))
            {
                PreviewContentLoaderService.Current.CleanupPreviewContent(viewElementContainer, ProjectDefinition.Current, identityToken);
            }

            FileSystemAccessService.Current.CreateDirectory(buildFolder);

            var projectBuildContext = MiriRa.Project.ProjectDefinition.Current.RetrievePreviewBuildContext(viewElementContainer);

            return new RenravelBuild
            {
                BuildFolder = buildFolder,
                CSharpFolder = Path.Combine(buildFolder),
                CSharpLibraryFolder = Path.Combine(buildFolder),
                CSharpWebFolder = Path.Combine(buildFolder),
                ResourcesFolder = Path.Combine(buildFolder, "Resources"),
                BuildOption = buildOption,
                ProjectBuildContext = projectBuildContext
            };
        }

        /// <summary>
        /// Generates IL into the build's IL folder. Build service errors are forwarded to
        /// RenravelErrorEvent only while this call runs, because the handler is attached just
        /// before and removed right after.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool BuildIl(RenravelBuild renravelBuild)
        {
            BeginBuildStage(RenravelBuildStage.GeneratingIl, "Generating IL");

            BuildService.Current.BuildError += BuildServiceOnBuildError;
            var buildOutcome = BuildService.Current.Build(renravelBuild.IlFolder, renravelBuild.BuildOption, renravelBuild.ProjectBuildContext);
            BuildService.Current.BuildError -= BuildServiceOnBuildError;

            // When entities are not regenerated, the entity Model IL from the last build is copied
            // into this build. This keeps IL\Name.Entity\Model populated, which is the InputPath
            // that ComputeCSharpLibrary hands to the parser.
            if (!renravelBuild.BuildOption.BuildEntity)
            {
                var entityFolderName = Name + ".Entity";
                var lastBuildModelFolder = Path.Combine(renravelBuild.LastGraphitBuild.IlFolder, entityFolderName, "Model");
                var indexedBuildModelFolder = Path.Combine(renravelBuild.IlFolder, entityFolderName, "Model");
                if (FileSystemAccessService.Current.DirectoryExists(lastBuildModelFolder))
                {
                    FileSystemAccessService.Current.CopyFiles(lastBuildModelFolder, indexedBuildModelFolder);
                }
            }

            // Closes the IL stage with the generation outcome and the time since BeginBuildStage.
            RaiseBuildStageEvent(buildOutcome, "Generating IL");
            return buildOutcome;
        }

        /// <summary>
        /// Collects the SOAP, REST and gRPC definitions and external references onto the build,
        /// because ComputeCSharpProject passes them on. It then either reuses the previous output
        /// or generates C# code and builds the project.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CommenceCommonBuild(RenravelBuild renravelBuild)
        {
            var buildOutcome = false;
            renravelBuild.SoapServiceProcessDefinitions = SoapServiceProcessDefinitionService.Current.RetrieveDefinitions(renravelBuild.ProjectBuildContext);
            renravelBuild.ExternalReferenceDefinitions = ExternalReferenceDefinitionService.Current.FindExternalReferencesAssociatedWithExternalProcesses(renravelBuild.ProjectBuildContext);
            renravelBuild.RestServiceProcessDefinitions = RestServiceProcessDefinitionService.Current.RetrieveDefinitions(renravelBuild.ProjectBuildContext);
            renravelBuild.RestServiceReferenceDefinitions = RestServiceReferenceDefinitionService.Current.RetrieveDefinitions(renravelBuild.ProjectBuildContext);
            renravelBuild.GrpcServiceProcessDefinitions = GrpcServiceProcessDefinitionService.Current.RetrieveDefinitions(renravelBuild.ProjectBuildContext);
            renravelBuild.GrpcServiceReferenceDefinitions = GrpcServiceReferenceDefinitionService.Current.RetrieveDefinitions(renravelBuild.ProjectBuildContext);

            // When nothing is to be regenerated, the previous C# output is copied. Without a last
            // build this path returns false and the build stops.
            if (!renravelBuild.BuildOption.BuildEntity && !renravelBuild.BuildOption.BuildProcess && !renravelBuild.BuildOption.BuildView)
            {
                if (renravelBuild.LastGraphitBuild != null)
                {
                    if (FileSystemAccessService.Current.DirectoryExists(renravelBuild.LastGraphitBuild.CSharpLibraryFolder))
                    {
                        FileSystemAccessService.Current.CopyFiles(renravelBuild.LastGraphitBuild.CSharpLibraryFolder, renravelBuild.CSharpLibraryFolder, true);
                    }

                    // Web folders exist only for implementation projects, so they are copied only
                    // for that project type.
                    if (ProjectType == "Implementation")
                    {
                        var lastBuildCsWebControllersFolder = Path.Combine(renravelBuild.LastGraphitBuild.CSharpWebFolder, "Controllers");
                        if (FileSystemAccessService.Current.DirectoryExists(lastBuildCsWebControllersFolder))
                        {
                            FileSystemAccessService.Current.CopyFiles(lastBuildCsWebControllersFolder, Path.Combine(renravelBuild.CSharpWebFolder, "Controllers"), true);
                        }

                        var lastBuildCsWebContentFolder = Path.Combine(renravelBuild.LastGraphitBuild.CSharpWebFolder, "wwwroot\\Content");
                        if (FileSystemAccessService.Current.DirectoryExists(lastBuildCsWebContentFolder))
                        {
                            FileSystemAccessService.Current.CopyFiles(lastBuildCsWebContentFolder, Path.Combine(renravelBuild.CSharpWebFolder, "wwwroot\\Content"), true);
                        }

                        var sourceFolder = renravelBuild.LastGraphitBuild.CSharpWebFolder;
                        var destinationFolder = renravelBuild.CSharpWebFolder;
                        if (FileSystemAccessService.Current.DirectoryExists(sourceFolder))
                        {
                            // Copies only files whose path ends in .cs or .asax from the web
                            // folder root, so "Startup.cs" is copied and "site.css" is not.
                            FileSystemAccessService.Current.CopyFiles(sourceFolder, destinationFolder, false, filePath => Regex.IsMatch(filePath, "\\.(cs|asax)$"));
                        }

                        var lastBuildCsWebUtilityFolder = Path.Combine(renravelBuild.LastGraphitBuild.CSharpWebFolder, "Utility");
                        if (FileSystemAccessService.Current.DirectoryExists(lastBuildCsWebUtilityFolder))
                        {
                            FileSystemAccessService.Current.CopyFiles(lastBuildCsWebUtilityFolder, Path.Combine(renravelBuild.CSharpWebFolder, "Utility"), true);
                        }
                    }

                    // No compiling takes place on this path, but listeners still receive Begin and
                    // End events for both stages, each with a near-zero duration.
                    BeginBuildStage(RenravelBuildStage.CompilingIl, "Compiling IL");
                    RaiseBuildStageEvent(true, "Compiling IL");

                    BeginBuildStage(RenravelBuildStage.BuildingProject, "Building Project");
                    RaiseBuildStageEvent(true, "Building Project");

                    buildOutcome = true;
                }
            }
            else
            {
                // C# library generation must succeed before the project binary is built from its
                // output.
                buildOutcome = ComputeCSharpLibrary(renravelBuild);
                if (buildOutcome)
                {
                    buildOutcome = ComputeCSharpProject(renravelBuild);
                }
            }

            return buildOutcome;
        }

        /// <summary>
        /// Assembles parser settings from the fields filled by the constructor and PrepareBuild,
        /// then runs entity parsing and library code generation. The same settings object is shared
        /// by both steps and by every gateway's WriteBaseClasses call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ComputeCSharpLibrary(RenravelBuild renravelBuild)
        {
            var buildOk = true;
            BeginBuildStage(RenravelBuildStage.CompilingIl, "Compiling IL");
            var parserSetting = new ParserSettings
            {
                InputPath = Path.Combine(renravelBuild.IlFolder, Name + ".Entity", "Model"),
                OutputPath = renravelBuild.CSharpFolder,
                Project = new ProjectSettings
                {
                    ProjectId = Id,
                    ProjectName = Name,
                    GroupName = Group,
                    RenravelProvidedFullyQualifiedNames = ProjectDefinition.Current.GetRenravelProvidedQualifiedNames(renravelBuild.ProjectBuildContext).ToList()
                },
                Build = new BuildSettings
                {
                    IsImplementation = ProjectType == "Implementation",
                    WebBuild = ProjectType == "Implementation",
                    UnitTestBuild = renravelBuild.IsUnitTestBuild,
                    IsBatchProcessingEnabled = UsesBatchProcessing,
                    DebugBuild = renravelBuild.BuildOption.DebugMode,
                    GenerateRepository = IsDatabaseEnabled
                },
                IdentityToken = new IdentityTokenSettings
                {
                    QualifiedName = IdentityModel,
                    UniqueIdentifier = IdentityIdentifierProperty,
                    LoadBehavior = IdentityLoadIdentifierBehavior,
                    LoadSystemBehavior = IdentityLoadSystemIdentifierBehavior,
                    IsSingleSignOnEnabled = DeploymentEnvironment != null && DeploymentEnvironment.UseSingleSignOn,
                    IdentityName = IdentityUsernameProperty,
                    LoadByIdentityBehavior = IdentityLoadUsernameBehavior,
                    IsViewElementLevelSecurityEnabled = IsViewElementLevelSecurityEnabled,
                    IsViewSecurityEnabled = UsesAuthorization,
                    ModelType = IdentityModelType,
                    LoadBehaviorInput = IdentityLoadIdentifierInput,
                    LoadBehaviorOutput = IdentityLoadIdentifierOutput,
                    LoadSystemBehaviorInput = IdentityLoadSystemIdentifierInput,
                    LoadSystemBehaviorOutput = IdentityLoadSystemIdentifierOutput,
                    LoadByIdentityBehaviorInput = IdentityLoadUsernameInput,
                    LoadByIdentityBehaviorOutput = IdentityLoadUsernameOutput,
                    UniqueIdentifierType = IdentityIdentifierPropertyType,
                    GetSecurityGroupsBehavior = IdenityGetSecurityGroupsBehavior,
                    GetSecurityGroupsBehaviorInput = IdentityGetSecurityGroupsInput,
                    GetSecurityGroupsBehaviorOutput = IdentityGetSecurityGroupsOutput,
                    IsDefaultUser = IsDefaultUser
                },
                EntityClassification = new EntityClassificationSettings()
                {
                    UiEntities = UiEntities,
                    EventEntities = EventEntities,
                    ReadOnlyEntities = ReadOnlyEntities
                },
                Debug = new DebugSettings
                {
                    RenravelPortNumber = Settings.Current.UserSettings.DebuggingPort,
                    RenravelRuntimeChecksum = DebuggerControlService.Current.CalculateProjectChecksum()
                },
                ServiceSettings = new ServiceSettings
                {
                    RequiresGrpcExposureSupport = ProcessDefinitionService.Current.HasGrpcServiceEndpoints(renravelBuild.ProjectBuildContext),
                    RequiresRestExposureSupport = ProcessDefinitionService.Current.HasRestServiceEndpoints(renravelBuild.ProjectBuildContext),
                    ServiceModels = renravelBuild.ServiceModels
                },
                ViewElementSettings = GetViewElementSettings(renravelBuild)
            };
            
            // The &= operator always evaluates its right side, so library code generation still
            // runs after an entity parse failure, and buildOk ends up true only if both steps
            // succeed.
            buildOk &= BuildEntityModel(renravelBuild, parserSetting);
            buildOk &= ComputeCSharpLibraryCode(renravelBuild, parserSetting);
            RaiseBuildStageEvent(buildOk, "Compiling IL");
            return buildOk;
        }

        /// <summary>
        /// Collects view element names for the parser. Dynamic types are non-system elements plus
        /// system elements that are based on another element, sorted by name. A single-element
        /// entry maps an element name to its PropertyNodeCreator fields; for example, Grid with
        /// fields A (PropertyNodeCreator) and B (Text) gives Grid mapped to [A].
        /// </summary>
        public ViewElementSettings GetViewElementSettings(RenravelBuild renravelBuild)
        {
            var viewElementDefinitions = ViewElementDefinitionService.Current.RetrieveDefinitions(renravelBuild.ProjectBuildContext).OrderBy(item => item.Name).ToList();
            var viewElementSettings = new ViewElementSettings
            {
                ViewElementDynamicTypes = viewElementDefinitions.Where(viewElement => !viewElement.IsSystemElement || viewElement.BasedOn != null).Select(viewElement => viewElement.Name).ToList() ?? new List<string>(),
                BaseViewElementDynamicTypes = new List<string> { "ViewElement" },
                SingleViewElementDynamicTypes = new Dictionary<string, List<string>>()
            };

            foreach (var viewElement in viewElementDefinitions.Where(item => item.DisplayFieldDetails.Any(displayItem => displayItem.EditorType == "PropertyNodeCreator")))
            {
                var propertyFieldNames = viewElement.DisplayFieldDetails.Where(item => item.EditorType == "PropertyNodeCreator").Select(item => item.FieldName).ToList();
                // Dictionary.Add throws when two definitions share a name and both have
                // PropertyNodeCreator fields.
                viewElementSettings.SingleViewElementDynamicTypes.Add(viewElement.Name, propertyFieldNames);
            }

            return viewElementSettings;
        }

        /// <summary>
        /// Gives false when no entry in RenravelLibraries has the container's library id. Otherwise
        /// it gives true without inspecting the library's preview generation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GeneratePreviewContentFiles(RenravelBuild renravelBuild, IViewElementContainerDefinition viewElementContainerDefinition)
        {
            var buildOk = true;
            var buildingLibrary = RenravelLibraries.FirstOrDefault(currentLibrary => currentLibrary.Id == viewElementContainerDefinition.LibraryDefinition.Id.Value);
            if (buildingLibrary == null)
            {
                buildOk = false;
            }
            else
            {
                buildingLibrary.GeneratePreviewContent(renravelBuild, viewElementContainerDefinition, RenravelLibraries);
            }
            RaiseBuildStageEvent(buildOk, "Generating web content");
            return buildOk;
        }

        /// <summary>
        /// Produces entity C# code, either by parsing the entity IL or, when entities are not
        /// regenerated, by copying entity-related folders from the last build. When neither applies
        /// it does nothing and returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool BuildEntityModel(RenravelBuild renravelBuild, ParserSettings parserSetting)
        {
            var buildOk = true;
            RaiseStageProgressEvent("Parsing Entity IL");

            if (renravelBuild.BuildOption.BuildEntity)
            {
                var entityParserGateway = new EntityParserGateway();
                // Each gateway is flushed before use, presumably to clear state left from an
                // earlier parse.
                entityParserGateway.Flush();
                var messageLogger = new CompilationErrorLogger();
                // Parser messages flow from the logger into MessageLoggerOnDetailsEvent and then
                // into RaiseErrorEvent as RenravelErrorEvent notifications.
                messageLogger.AttachErrorHandler(MessageLoggerOnDetailsEvent);
                entityParserGateway.RegisterLogger(messageLogger);
                try
                {
                    buildOk = entityParserGateway.Parse(parserSetting);
                }
                finally
                {
                    // The logger is unregistered in finally, so it is detached from the gateway
                    // even when Parse throws.
                    entityParserGateway.UnregisterLogger();
                }

                messageLogger.DetachErrorHandler(MessageLoggerOnDetailsEvent);
                if (buildOk)
                {
                    // Entity base classes are written only after a successful parse.
                    entityParserGateway.WriteBaseClasses(parserSetting);
                }
            }
            else if(renravelBuild.LastGraphitBuild != null)
            {
                // Each library folder of the last build contributes its Model, Repository and
                // Service\Model folders. The library whose folder name equals the project Name
                // also contributes Factory, Migrations, Utility and CustomException.
                var libraryFolders = Directory.GetDirectories(renravelBuild.LastGraphitBuild.CSharpLibraryFolder, "*");
                var fileSystemAccessService = FileSystemAccessService.Current;
                foreach (var libraryFolder in libraryFolders)
                {
                    var libraryName = Path.GetFileName(libraryFolder);
                    var lastBuildLibraryFolder = Path.Combine(renravelBuild.LastGraphitBuild.CSharpLibraryFolder, libraryName);
                    var currentBuildLibraryFolder = Path.Combine(renravelBuild.CSharpLibraryFolder, libraryName);
                    if (fileSystemAccessService.DirectoryExists(Path.Combine(lastBuildLibraryFolder, "Model")))
                    {
                        fileSystemAccessService.CopyFiles(Path.Combine(lastBuildLibraryFolder, "Model"), Path.Combine(currentBuildLibraryFolder, "Model"));
                    }
                    if (fileSystemAccessService.DirectoryExists(Path.Combine(lastBuildLibraryFolder, "Repository")))
                    {
                        fileSystemAccessService.CopyFiles(Path.Combine(lastBuildLibraryFolder, "Repository"), Path.Combine(currentBuildLibraryFolder, "Repository"));
                    }
                    if (fileSystemAccessService.DirectoryExists(Path.Combine(lastBuildLibraryFolder, "Service", "Model")))
                    {
                        fileSystemAccessService.CopyFiles(Path.Combine(lastBuildLibraryFolder, "Service", "Model"), Path.Combine(currentBuildLibraryFolder, "Service", "Model"));
                    }
                    if (libraryName == Name)
                    {
                        if (fileSystemAccessService.DirectoryExists(Path.Combine(lastBuildLibraryFolder, "Factory")))
                        {
                            fileSystemAccessService.CopyFiles(Path.Combine(lastBuildLibraryFolder, "Factory"), Path.Combine(currentBuildLibraryFolder, "Factory"));
                        }
                        if (fileSystemAccessService.DirectoryExists(Path.Combine(lastBuildLibraryFolder, "Migrations")))
                        {
                            fileSystemAccessService.CopyFiles(Path.Combine(lastBuildLibraryFolder, "Migrations"), Path.Combine(currentBuildLibraryFolder, "Migrations"));
                        }
                        if (fileSystemAccessService.DirectoryExists(Path.Combine(lastBuildLibraryFolder, "Utility")))
                        {
                            fileSystemAccessService.CopyFiles(Path.Combine(lastBuildLibraryFolder, "Utility"), Path.Combine(currentBuildLibraryFolder, "Utility"));
                        }
                        if (fileSystemAccessService.DirectoryExists(Path.Combine(lastBuildLibraryFolder, "CustomException")))
                        {
                            fileSystemAccessService.CopyFiles(Path.Combine(lastBuildLibraryFolder, "CustomException"), Path.Combine(currentBuildLibraryFolder, "CustomException"));
                        }

                    }
                }
                // The EntityDbContext.Views.cs file at the root of the library folder is carried
                // over separately, because it is not inside any library subfolder.
                if (fileSystemAccessService.FileExists(Path.Combine(renravelBuild.LastGraphitBuild.CSharpLibraryFolder, "EntityDbContext.Views.cs")))
                {
                    fileSystemAccessService.CopyFile(Path.Combine(renravelBuild.LastGraphitBuild.CSharpLibraryFolder, "EntityDbContext.Views.cs"),
                                                     Path.Combine(renravelBuild.CSharpLibraryFolder, "EntityDbContext.Views.cs"));
                }
            }
            return buildOk;
        }

        /// <summary>
        /// Generates C# for every root library, then writes the process, data transfer and service
        /// process base classes, plus view base classes outside test mode. Base classes are written
        /// only when every library succeeded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ComputeCSharpLibraryCode(RenravelBuild renravelBuild, ParserSettings parserSettings)
        {
            var buildOk = true;
            var processParserGateway = new ProcessParserGateway();
            processParserGateway.Flush();
            var dataTransferParserGateway = new DataTransferParserGateway();
            dataTransferParserGateway.Flush();
            #region Library runtime processor

            foreach (var renravelLibrary in RenravelLibraries)
            {
                RaiseStageProgressEvent("Parsing " + renravelLibrary.Name + "'s IL");
                // Every library is attempted even after an earlier one fails, because &= evaluates
                // each call. The overall result is true only if all of them succeed.
                var libraryOk = renravelLibrary.GenerateLibraryCSharp(renravelBuild, parserSettings.Project.RenravelProvidedFullyQualifiedNames);
                buildOk &= libraryOk;
            }
            #endregion
            if (buildOk)
            {
                processParserGateway.WriteBaseClasses(parserSettings);
                dataTransferParserGateway.WriteBaseClasses(parserSettings);
                new ServiceProcessParserGateway().WriteBaseClasses(parserSettings);
                if (!renravelBuild.BuildOption.TestMode)
                {
                    new ViewParserGateway().WriteBaseClasses(parserSettings);
                }
            }
            // When processes are not regenerated, the generated repository DbContext file of the
            // project's own library is copied from the last build after library generation has
            // run.
            if (!renravelBuild.BuildOption.BuildProcess && renravelBuild.LastGraphitBuild != null)
            {
                var lastBuildFile = Path.Combine(renravelBuild.LastGraphitBuild.CSharpLibraryFolder, Name, "Repository", "EntityDbContext.Generated1.cs");
                if (FileSystemAccessService.Current.FileExists(lastBuildFile))
                {
                    FileSystemAccessService.Current.CopyFile(lastBuildFile, Path.Combine(renravelBuild.CSharpLibraryFolder, Name, "Repository", "EntityDbContext.Generated1.cs"));
                }
            }

            return buildOk;
        }

        /// <summary>
        /// Builds the project binary. It first places runtime assemblies, the license, external
        /// references and, in debug mode, the debugging files into the Resources folder, and the
        /// ProjectGenerator result becomes the outcome.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ComputeCSharpProject(RenravelBuild renravelBuild)
        {
            var buildOk = true;
            BeginBuildStage(RenravelBuildStage.BuildingProject, "Building Project");

            RaiseStageProgressEvent("Copying System files");

            var logicSourceCodePath = Path.Combine(renravelBuild.ResourcesFolder, "Assembly");
            var coreDllPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Settings.Current.CoreDllDirectoryName);
            // Core assemblies are taken from the folder under the application's base directory
            // named by CoreDllDirectoryName and copied to Resources\Assembly.
            FileSystemAccessService.Current.CopyFiles(coreDllPath, logicSourceCodePath);

            // The license is written only when the project carries license content, decoded from
            // its base64 form into Resources\License.
            if (ProjectDefinition.Current.ProjectLicenseContent.IsNotEmpty())
            {
                string licenseFilePath = Path.Combine(Path.Combine(renravelBuild.ResourcesFolder, "License"), Settings.Current.ProjectLicenseFileName);
                FileSystemAccessService.Current.WriteFileBytesFromBase64String(licenseFilePath, ProjectDefinition.Current.ProjectLicenseContent, true);
            }

            CopyExternalReferences(renravelBuild.ResourcesFolder, renravelBuild.ExternalReferenceDefinitions.ToList());

            // Debug builds also get the debugging instrumentation assembly and the debugging
            // client in Resources\Assembly. The license file is copied under a new name only when
            // it exists next to the application.
            if (renravelBuild.BuildOption.DebugMode)
            {
                var renravelDebuggingInstrumentationDllPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Settings.Current.DebuggingInstrumentationDllName);
                var renravelDebuggingInstrumentationLicenseFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Settings.Current.RenravelLicenseName);
                FileSystemAccessService.Current.CopyFile(renravelDebuggingInstrumentationDllPath, logicSourceCodePath);
                FileSystemAccessService.Current.CopyFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Renravel.DebuggingClient.dll"), logicSourceCodePath);
                if (FileSystemAccessService.Current.FileExists(renravelDebuggingInstrumentationLicenseFilePath))
                {
                    var destinationPath = Path.Combine(logicSourceCodePath, Settings.Current.DebuggingInstrumentationDllLicenseName);
                    FileSystemAccessService.Current.CopyFile(renravelDebuggingInstrumentationLicenseFilePath, destinationPath);
                }
            }

            // The C# project is named Group.Name; for example, group "Sales" and name "Orders"
            // give "Sales.Orders".
            var csharpBuildSetting = new CSharpBuildSettings
            {
                CSharpProjectName = Group + "." + Name,
                DebugMode = renravelBuild.BuildOption.DebugMode,
                DebuggingLogFilePath = renravelBuild.BuildOption.DebuggingLogFilePath,
                TestMode = renravelBuild.BuildOption.TestMode,
                DatabaseMode = renravelBuild.BuildOption.DatabaseMode,
                BuildEntity = renravelBuild.BuildOption.BuildEntity,
                DeploymentEnvironment = DeploymentEnvironment,
                ProjectEncryptionKey = ProjectEncryptionKey,
                SoapServiceProcessDefinitions = renravelBuild.SoapServiceProcessDefinitions,
                ExternalReferenceDefinitions = renravelBuild.ExternalReferenceDefinitions,
                RestServiceProcessDefinitions = renravelBuild.RestServiceProcessDefinitions,
                RestServiceReferenceDefinitions = renravelBuild.RestServiceReferenceDefinitions,
                GrpcServiceProcessDefinitions = renravelBuild.GrpcServiceProcessDefinitions,
                GrpcServiceReferenceDefinitions = renravelBuild.GrpcServiceReferenceDefinitions,
                SystemDate = renravelBuild.BuildOption.SystemDate,
                CurrencyCode = renravelBuild.BuildOption.CurrencyCode,
                CurrencySymbol = renravelBuild.BuildOption.CurrencySymbol,
                CurrencyDecimalCount = renravelBuild.BuildOption.CurrencyDecimalCount,
                SessionTimeout = renravelBuild.BuildOption.SessionTimeout,
                DefaultViewUrl = renravelBuild.BuildOption.DefaultViewUrl
            };
            RaiseStageProgressEvent("Building Project Binary");
            var projectGenerator = new ProjectGenerator(this);
            // This result replaces the initial true, so the stage succeeds exactly when the
            // generator reports success.
            buildOk = projectGenerator.BuildLibraryProject(renravelBuild.CSharpLibraryFolder, Group, Name, Id, csharpBuildSetting);
            RaiseBuildStageEvent(buildOk, "Building Project");
            return buildOk;
        }

        /// <summary>
        /// Deploys the website of every library whose Type is "Implementation". gRPC and REST
        /// endpoints are first stored on the build so each library can read them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool DeployWebsites(RenravelBuild renravelBuild)
        {
            var deployWebApp = true;
            BeginBuildStage(RenravelBuildStage.DeployingWebsite, "Deploying website(s)");
            renravelBuild.GrpcServiceEndPoints = ProcessDefinitionService.Current.FindGrpcServiceEndpoints(renravelBuild.ProjectBuildContext);
            renravelBuild.RestServiceEndpoints = ProcessDefinitionService.Current.FindRestServiceEndpoints(renravelBuild.ProjectBuildContext);
            foreach (var library in RenravelLibraries)
            {
                if (library.Type == "Implementation")
                {
                    RaiseStageProgressEvent("Deploying " + library.Name + "'s Website");
                    var libraryDeployed = library.DeployWebsite(renravelBuild, RenravelLibraries);
                    // All implementation libraries are attempted even after one fails, and the
                    // overall result is the AND of every library's result.
                    deployWebApp &= libraryDeployed;
                }
            }
            RaiseBuildStageEvent(deployWebApp, "Deploying website(s)");
            return deployWebApp;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FinishBuild(bool success)
        {
            // The settings are changed inside a batch update, so build status, mode, database
            // flag, time, folder and version are stored together.
            var userSettings = MiriRa.Configuration.UserSettings.Current;

            userSettings.BeginBatchUpdate();
            userSettings.SetBuildCompletedStatus(success);
            userSettings.SetLastBuildMode(userSettings.BuildMode);
            userSettings.SetLastProjectBuildDatabaseEnabled(MiriRa.Project.ProjectDefinition.Current.IsDatabaseEnabled);
            userSettings.SetLastProjectBuildTimestamp(DateTime.Now.Ticks);
            // Only the folder name is stored, for example "B" followed by fourteen digits, or
            // Name-Current for test builds.
            userSettings.SetLastBuildFolder(Path.GetFileName(_buildFolder));

            userSettings.SetLastProjectBuildRenravelVersion(MiriRa.Configuration.Settings.Current.RenravelVersion);
            userSettings.EndBatchUpdate();
        }

        /// <summary>
        /// The cast throws InvalidCastException if the logger raises the event with any other
        /// argument type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MessageLoggerOnDetailsEvent(object sender, EventArgs e)
        {
            RaiseErrorEvent((RenravelCompilationErrorEventArgs)e);
        }

        /// <summary>
        /// Information event tagged with the stage currently open, used for progress messages
        /// inside a stage.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseStageProgressEvent(string message)
        {
            RaiseBuildStageEvent(_currentBuildStage, message);
        }

        /// <summary>
        /// Information event for an explicit stage, marked complete with zero milliseconds. The
        /// entry points use it for the Start and Complete markers outside stage timing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseBuildStageEvent(RenravelBuildStage buildStage, string message)
        {
            var renravelBuildDetail = new RenravelBuildDetail()
            {
                Stage = buildStage,
                Type = RenravelBuildEventType.Information,
                Message = message,
                Complete = true,
                Milliseconds = 0
            };
            OnRenravelBuildEvent(new RenravelBuildEventArgs(renravelBuildDetail));
        }

        /// <summary>
        /// Opens a stage: it records the start tick and the stage that later progress and end
        /// events are tagged with, then raises a Begin event that is not yet complete.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BeginBuildStage(RenravelBuildStage buildStage, string message)
        {
            _stageStart = Environment.TickCount;
            _currentBuildStage = buildStage;
            var renravelBuildDetail = new RenravelBuildDetail()
            {
                Stage = buildStage,
                Type = RenravelBuildEventType.Begin,
                Message = message,
                Complete = false,
                Milliseconds = 0
            };
            OnRenravelBuildEvent(new RenravelBuildEventArgs(renravelBuildDetail));
        }

        /// <summary>
        /// Closes the current stage with an End event. Complete carries the success flag and
        /// Milliseconds the time since BeginBuildStage.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseBuildStageEvent(bool success, string message)
        {
            var renravelBuildDetail = new RenravelBuildDetail()
            {
                Stage = _currentBuildStage,
                Type = RenravelBuildEventType.End,
                Message = message,
                Complete = success,
                Milliseconds = Environment.TickCount - _stageStart
            };
            OnRenravelBuildEvent(new RenravelBuildEventArgs(renravelBuildDetail));
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are kept only where the EVAL
        /// symbol is defined.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining), System.Diagnostics.Conditional("EVAL")]
        private void ClearBuildSourceFiles(string folderName)
        {
            BuildService.Current.ClearBuildSourceContent(folderName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildServiceOnBuildError(object sender, BuildServiceErrorEventArgs buildServiceErrorEventArgs)
        {
            // Process models are shown with the category "Behavior"; any other model type uses the
            // name of its ModelType value.
            var category = buildServiceErrorEventArgs.ModelDefinition.ModelType == Common.ModelType.Process ? "Behavior" : Convert.ToString(buildServiceErrorEventArgs.ModelDefinition.ModelType);
            // The item is shown as "Owner > Model" when an owner is present, for example "Customer
            // > Save", and as the model's display name otherwise.
            var renravelErrorDetail = new RenravelErrorDetail()
            {
                Category = category,
                IlItem = (buildServiceErrorEventArgs.Owner != null ? buildServiceErrorEventArgs.Owner.DisplayName + " > " : String.Empty) + buildServiceErrorEventArgs.ModelDefinition.DisplayName,
                Message = buildServiceErrorEventArgs.ThrownException.Message,
                Exception = buildServiceErrorEventArgs.ThrownException,
                LibraryName = buildServiceErrorEventArgs.LibraryName,
                ModelDefinition = buildServiceErrorEventArgs.ModelDefinition
            };
            // IL translation failures add their translation error description as the comment;
            // other exceptions leave the comment empty.
            if (buildServiceErrorEventArgs.ThrownException is IlTranslationException)
            {
                var ilTranslationException = (IlTranslationException)buildServiceErrorEventArgs.ThrownException;
                renravelErrorDetail.Comment = ilTranslationException.TranslationErrorDescription;
            }
            OnRenravelErrorEvent(new RenravelErrorEventArgs(renravelErrorDetail));
        }

        #endregion
    }
}
