/*
 * Declares a gateway for parsing and for writing base classes, plus the settings interfaces that
 * describe one parser run. IParserSettings groups one section per area: project, build, identity
 * token, entity classification, debug, services and view elements. SourceCodeContextBase passes
 * each section to the matching context constructor. Loggers passed to the gateway use the MSBuild
 * ILogger type from Microsoft.Build.Framework.
 */
using System.Collections.Generic;
using Microsoft.Build.Framework;

namespace VelroLor.Grammar.Common.Interface
{
    /// <summary>
    /// Parse and WriteBaseClasses both take the whole IParserSettings. Loggers are registered one
    /// at a time, and UnregisterLogger takes no argument.
    /// </summary>
    public interface IParserGateway
    {
        bool Parse(IParserSettings parserSettings);

        void RegisterLogger(ILogger parseLogger);

        void UnregisterLogger();

        void WriteBaseClasses(IParserSettings parserSettings);
    }

    /// <summary>
    /// Passed as a whole to the ProjectContext constructor when SourceCodeContextBase is created.
    /// </summary>
    public interface IProjectSettings
    {
        string ProjectId { get; set; }
        string ProjectName { get; set; }
        string GroupName { get; set; }
        string LibraryName { get; set; }

        List<string> RenravelProvidedFullyQualifiedNames { get; set; }
    }

    /// <summary>
    /// Read by the IdentityTokenContext constructor. Several behaviors come as a triple of name,
    /// input and output strings.
    /// </summary>
    public interface IIdentityTokenSettings
    {
        string QualifiedName { get; set; }
        string ModelType { get; set; }

        // Authentication Properties
        string UniqueIdentifier { get; set; }
        string UniqueIdentifierType { get; set; }
        string LoadBehavior { get; set; }
        string LoadBehaviorInput { get; set; }
        string LoadBehaviorOutput { get; set; }
        string LoadSystemBehavior { get; set; }
        string LoadSystemBehaviorInput { get; set; }
        string LoadSystemBehaviorOutput { get; set; }
        // Authorization Properties
        bool IsSingleSignOnEnabled { get; set; }
        string IdentityName { get; set; }
        string LoadByIdentityBehavior { get; set; }
        string LoadByIdentityBehaviorInput { get; set; }
        string LoadByIdentityBehaviorOutput { get; set; }
        string GetSecurityGroupsBehavior { get; set; }
        string GetSecurityGroupsBehaviorInput { get; set; }
        string GetSecurityGroupsBehaviorOutput { get; set; }
        bool IsViewSecurityEnabled { get; set; }
        bool IsViewElementLevelSecurityEnabled { get; set; }
        // Authorization Skipping Properties
        bool IsDefaultUser { get; set; }
    }

    /// <summary>
    /// Three lists that sort entity names into UI, event and read-only groups, handed to
    /// EntityClassificationContext.
    /// </summary>
    public interface IEntityClassificationSettings
    {
        List<string> UiEntities { get; set; }

        List<string> EventEntities { get; set; }

        List<string> ReadOnlyEntities { get; set; }
    }

    /// <summary>
    /// Build switches, handed as a whole to BuildContext.
    /// </summary>
    public interface IBuildSettings
    {
        bool IsImplementation { get; set; }

        bool WebBuild { get; set; }

        bool UnitTestBuild { get; set; }

        bool IsBatchProcessingEnabled { get; set; }

        bool DebugBuild { get; set; }

        bool GenerateRepository { get; set; }
    }

    /// <summary>
    /// An int port number and a string checksum, handed to DebugContext.
    /// </summary>
    public interface IDebugSettings
    {
        int RenravelPortNumber { get; set; }

        string RenravelRuntimeChecksum { get; set; }
    }

    /// <summary>
    /// Each property here feeds one context constructor in SourceCodeContextBase. ServiceSettings
    /// and ViewElementSettings may be null, since those two constructors check for null.
    /// </summary>
    public interface IParserSettings
    {
        string InputPath { get; set; }
        string OutputPath { get; set; }

        IProjectSettings Project { get; set; }

        IBuildSettings Build { get; set; }

        IIdentityTokenSettings IdentityToken { get; set; }

        IEntityClassificationSettings EntityClassification { get; set; }

        IDebugSettings Debug { get; set; }

        IServiceSettings ServiceSettings { get; set; }

        IViewElementSettings ViewElementSettings { get; set; }
    }

    /// <summary>
    /// ServiceContext turns each ServiceModels string into a QualifiedName, and it treats a null
    /// list as empty.
    /// </summary>
    public interface IServiceSettings
    {
        bool RequiresGrpcExposureSupport { get; set; }
        bool RequiresRestExposureSupport { get; set; }
        bool RequiresSoapSupport { get; set; }
        List<string> ServiceModels { get; set; }
    }

    /// <summary>
    /// Has no property for the List forms, because ViewElementContext builds those from
    /// ViewElementDynamicTypes.
    /// </summary>
    public interface IViewElementSettings
    {
        List<string> ViewElementDynamicTypes { get; set; }

        List<string> BaseViewElementDynamicTypes { get; set; }

        Dictionary<string, List<string>> SingleViewElementDynamicTypes { get; set; }
    }
}
