/*
 * Declares shared contracts and vocabularies for the common layer: a no-argument initialization
 * hook, a broad file-system service, a source of logger data, a service that returns content for a
 * location string, enums that classify models and model resources, and three callback delegates.
 * Nothing here holds state or carries code. The pieces meet in
 * IFileSystemAccessService.SynchronizeFolders, which takes one delegate of each kind, and in
 * ISettings, whose per-model lookups take a ModelType.
 */
namespace Renravel.Common
{

    /// <summary>
    /// This interface will be used by all modules in order to initialize properties that need to happen at time of loading.
    /// </summary>
    [Renravel.Common.Attribute.UsedImplicitly]
    public interface IAssemblyInitializer
    {
        /// <summary>
        /// Has no parameters and no return value, so an implementer must draw whatever it
        /// configures from its own state; nothing here fixes an order among several initializers.
        /// </summary>
        void Initialize();
    }



    /// <summary>
    /// Bundles disk operations behind one interface, so callers depend on this contract rather than
    /// on direct System.IO calls; sizes and line counts come back as long rather than int.
    /// </summary>
    public interface IFileSystemAccessService
    {
        long CalculateAvailableFreeSpace(string directoryPath);

        long CalculateDirectorySize(string directoryPath, bool recurse);

        /// <summary>
        /// fileExtensions narrows which files are read for the count; the result is a long, so
        /// totals over many files are not capped at int range.
        /// </summary>
        long CalculateFileLineCount(string directory, string[] fileExtensions);

        void CopyFile(string sourcePath, string destinationPath);

        /// <summary>
        /// The three CopyFiles overloads add, in turn, a makeWriteable switch and an
        /// inclusionFilter that receives a path and returns true for entries to copy.
        /// </summary>
        void CopyFiles(string sourcePath, string destinationPath, bool makeWriteable);
        void CopyFiles(string sourcePath, string destinationPath);
        void CopyFiles(string sourcePath, string destinationPath, bool makeWriteable, System.Func<string, bool> inclusionFilter);

        void CreateDirectory(string path);

        void DeleteFile(string path);

        bool DirectoryExists(string path);

        void EnsureFileExists(string filePath);

        System.Collections.Generic.IEnumerable<string> EnumerateFileSystemEntries(string directory, string searchPattern);
        System.Collections.Generic.IEnumerable<string> EnumerateFileSystemEntries(string directory, string searchPattern, bool recursive);

        /// <summary>
        /// With the defaults, a call asks for directory entries along with files and only the top
        /// level; pass returnDirectoryEntries false for files only, or recurse true to descend.
        /// </summary>
        System.Collections.Generic.IEnumerable<string> EnumerateFileSystemEntriesByExtension(string directory, string[] fileExtensions, bool returnDirectoryEntries = true, bool recurse = false);

        bool FileExists(string path);

        string FindLatestSubDirectory(string path);

        System.DateTime GetLastUpdate(string path);

        bool IsDirectory(string path);

        bool IsDirectoryNotEmpty(string path);

        bool IsReadOnly(string path);

        void MergeDirectoryContent(string sourceDirectory, string outputFile);

        void MergeDirectoryContent(System.Collections.Generic.IEnumerable<string> sourceDirectories, string outputFile);

        void MergeTextFiles(System.Collections.Generic.IEnumerable<string> files, string outputFile);

        void MoveFile(string sourcePath, string destinationPath, bool overwriteExistingFile = false);

        /// <summary>
        /// Stream is IDisposable, so the caller that receives it is responsible for disposing it to
        /// release the file handle; the same holds for OpenWrite.
        /// </summary>
        System.IO.Stream OpenRead(string path);

        System.IO.Stream OpenWrite(string path);

        /// <summary>
        /// Both optional flags have defaults, forceWritable true and throwOnIOException false, so
        /// by default a caller asks not to have I/O exceptions thrown; RemoveEmptyDirectories
        /// shares that false default.
        /// </summary>
        void PurgeDirectoryContents(string directory, bool forceWritable = true, bool throwOnIOException = false);

        string ReadAllText(string path);

        string ReadAllToBase64String(string path);

        void RemoveDirectories(string sourceDirectory);

        void RemoveDirectory(string directoryPath);

        void RemoveEmptyDirectories(string directoryPath, bool throwOnIOException = false);

        void RemoveFile(string path);

        void RemoveFiles(string sourceDirectory);
        /// <summary>
        /// Unlike PurgeDirectoryContents and RemoveEmptyDirectories, this overload defaults
        /// throwOnIOException to true, so omitting the argument opts into exceptions; the
        /// two-argument overload exposes neither extension filter nor flag.
        /// </summary>
        void RemoveFiles(string sourceDirectory, string[] fileExtensions, bool recursive, bool throwOnIOException = true);

        /// <summary>
        /// FileSystemRights is a flags enum, so several rights can be combined with | in one call.
        /// </summary>
        void SetFileAccessRights(string filePath, System.Security.AccessControl.FileSystemRights rights);

        /// <summary>
        /// Takes one callback per change kind, in the order added, deleted, updated; the second
        /// overload adds an inclusionFilter predicate over paths, matching the one CopyFiles
        /// accepts.
        /// </summary>
        void SynchronizeFolders(string sourceFolder, string destinationFolder, OnFileAdded fileAdded, OnFileDeleted fileDeleted, OnFileUpdated fileUpdated);
        void SynchronizeFolders(string sourceFolder, string destinationFolder, OnFileAdded fileAdded, OnFileDeleted fileDeleted, OnFileUpdated fileUpdated, System.Func<string, bool> inclusionFilter);

        /// <summary>
        /// sizeInKiloBytes is uint, so a negative size cannot be passed.
        /// </summary>
        void TrimFile(string fileToTrim, uint sizeInKiloBytes, bool trimAtFirstLineBreak);

        void Write(string pathName, System.IO.Stream contents);

        void WriteFile(string path, string contents);
        /// <summary>
        /// The overloads without createMissingDirectory leave that choice to the implementation;
        /// the same pairing appears for WriteFileBytesFromBase64String.
        /// </summary>
        void WriteFile(string path, string contents, bool createMissingDirectory);

        void WriteFileBytesFromBase64String(string path, string base64Contents);
        void WriteFileBytesFromBase64String(string path, string base64Contents, bool createMissingDirectory);
    }
    /// <summary>
    /// ArchiveFilePath and Timestamp are settable while Data and ProjectPath are read-only, so a
    /// consumer can record where and when the data is archived but cannot replace the XML payload
    /// or project path through this interface.
    /// </summary>
    public interface ILoggerDataProvider
    {
        string ArchiveFilePath
        {
            get;
            set;
        }

        System.Xml.Linq.XElement Data
        {
            get;
        }

        string ProjectPath
        {
            get;
        }

        System.DateTime Timestamp
        {
            get;
            set;
        }
    }
    public interface IUriService
    {
        string GetServiceContent(string location);
    }

    /// <summary>
    /// Values are pinned to 0 and 1; FriendlyName carries display text separate from the member
    /// name.
    /// </summary>
    public enum ModelResourceType
    {
        /// <summary>
        /// Definitions for external service addresses
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("Service Address")]
        ServiceAddressDefinition = 0,

        /// <summary>
        /// References to external assembly (or assemblies).
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("External Reference Dll")]
        ExternalReferenceResourceDefinition = 1
    }


    /// <summary>
    /// None is 0 and each later member takes the previous value plus one, so Process is 1, Entity 2
    /// and ServiceResource 20; only the first twenty-one members carry a FriendlyName.
    /// </summary>
    public enum ModelType
    {
        /// <summary>
        /// None
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("None")]
        None = 0,

        /// <summary>
        /// Process
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("Behavior")]
        Process,

        /// <summary>
        /// Entity
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("Entity")]
        Entity,

        /// <summary>
        /// Query
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("Query Service")]
        QueryService,

        /// <summary>
        /// SoapServiceProcess
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("SOAP Process")]
        SoapServiceProcess,

        /// <summary>
        /// GrpcServiceProcess
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("gRPC Process")]
        GrpcServiceProcess,

        /// <summary>
        /// View Element
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("View Element")]
        ViewElement,

        /// <summary>
        /// View
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("View")]
        View,

        /// <summary>
        /// Element Pack
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("Element Pack")]
        ViewElementPack,

        /// <summary>
        /// Locale
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("Locale")]
        Locale,

        /// <summary>
        /// Change log
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("Change Log")]
        ChangeLog,

        /// <summary>
        /// View Element compatibility
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("View Element Compatibility")]
        ViewElementCompatibility,

        /// <summary>
        /// Reference library
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("External Reference")]
        ExternalReference,

        /// <summary>
        /// External Process
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("External Process")]
        ExternalProcess,

        /// <summary>
        /// Service Reference
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("Service Reference")]
        ServiceReference,

        /// <summary>
        /// RestServiceProcess
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("REST Process")]
        RestServiceProcess,

        /// <summary>
        /// DataTransfer
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("Data Contract")]
        DataTransfer,

        /// <summary>
        /// RestServiceReference
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("Rest Service Reference")]
        RestServiceReference,

        /// <summary>
        /// SoapServiceReference
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("Soap Service Reference")]
        SoapServiceReference,

        /// <summary>
        /// GrpcServiceReference
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("gRPC Service Reference")]
        GrpcServiceReference,

        /// <summary>
        /// Service Resource Definition
        /// </summary>
        [Renravel.Common.Attribute.FriendlyName("Service Resource")]
        ServiceResource,
        /// <summary>
        /// Numbering continues from ServiceResource, so AccessRule is 21 and Acl 22; inserting or
        /// reordering any member above this point shifts the value of every later one, which
        /// matters wherever a ModelType is stored or compared as an integer.
        /// </summary>
        AccessRule,
        Acl,
        Action,
        Activity,
        ActorType,
        AppLogicDiagram,
        AsynchronousProcess,
        AuditPolicy,
        Blank,
        BlockingPolicy,
        BusinessEntity,
        BusinessIntelligenceView,
        BusinessIntelligenceViewTest,
        BusinessRule,
        BusinessTerm,
        CalculatedElement,
        ChangeTracking,
        Class,
        Code,
        Command,
        Common,
        ComplexType,
        Connection,
        DataContractDiagram,
        DataOperation,
        DataProcess,
        DataService,
        DataTransferDiagram,
        DataTransferObject,
        DataType,
        DeploymentEnvironment,
        DiagramMap,
        DomainModel,
        Element,
        EmbeddedScreen,
        EntityReadModel,
        EntityType,
        Enum,
        Enumeration,
        EnumerationEntity,
        Event,
        EventProcess,
        ExcelApplication,
        ExternalReferenceService,
        ExternalService,
        ExternalServiceDiagram,
        ExternalServiceModel,
        FolderDeprecated,
        ForeignKeyEntityDiagram,
        Form,
        FormDevice,
        FormViewContainerDefinition,
        Gadget,
        Graph,
        GrpcProvider,
        GrpcServiceModel,
        GrpcServiceReferenceProcess,
        HttpServiceTransfer,
        Integration,
        Interface,
        InterfaceReference,
        Internal,
        Invalid,
        Language,
        Library,
        LocalAction,
        MatrixMap,
        Method,
        MissingElement,
        MissingGrpcServiceReferenceDefinition,
        MissingSoapServiceReferenceDefinition,
        ModalDialogViewContainerDefinition,
        Module,
        Operation,
        Page,
        PageProcess,
        PostConditionPolicy,
        PreConditionPolicy,
        ProcessAgent,
        ProcessDiagram,
        ProcessElement,
        ProcessMap,
        Proxy,
        Report,
        RestProvider,
        RestServiceModel,
        Rule,
        ScheduledEvent,
        Schema,
        SchemaElement,
        Screen,
        Security,
        ServerType,
        Service,
        ServiceAddress,
        ServiceDefinition,
        ServiceDiagram,
        ServiceModel,
        ServiceProcess,
        ServiceReferenceGeneric,
        ServiceSettings,
        SoapProvider,
        StateMachineDefinition,
        Structure,
        SystemSwitch,
        TimedEvent,
        TransferType,
        TreeMap,
        Typeform,
        UI,
        UdpMenuTransfer,
        ViewAssembler,
        ViewDiagram,
        ViewElementDiagram,
        ViewProvider,
        ViewRoot,
        WebForm,
        WebPartViewElementContainer,
        WebService,
        WebServiceApplicationConfigurationDefinition,
        WebServiceProcess,
        WebTask,
        Workflow,
        WorkflowDefinition,
    }


    /// <summary>
    /// These three delegate types are what SynchronizeFolders takes; each returns void, so a
    /// handler can observe a change but cannot cancel it through a return value. OnFileAdded gets
    /// two paths, OnFileDeleted one, OnFileUpdated two.
    /// </summary>
    public delegate void OnFileAdded(string source, string destination);
    public delegate void OnFileDeleted(string file);
    public delegate void OnFileUpdated(string originalFile, string updatedFile);
}
