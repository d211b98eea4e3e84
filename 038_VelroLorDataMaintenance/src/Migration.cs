/*
 * Deploys a code-first entity model to SQL Server and records each deployment. A schema pass loads
 * the compiled entity assembly in a separate AppDomain, scripts pending Entity Framework
 * migrations against the live database, and runs the script section by section. A seed pass turns
 * the entity-row changes queued in the global DataChangeService into a seed script and runs it.
 * Each run that succeeds is written to the deployment table. The script, and for seed runs the
 * identifier map file, are then checked in through IFileControl. A lazily rebuilt entity graph and
 * an entity-table cache are the shared state; the cache is emptied along with the pending changes.
 */
using VelroLor.DataMaintenance.Database;
using VelroLor.DataMaintenance.Interface;
using VelroLor.DataMaintenance.EntityMetadata;
using VelroLor.Framework.Application;
using VelroLor.Framework.CodeWriters;
using VelroLor.Framework.DataStructures;
using VelroLor.Framework.Reflection;
using VelroLor.Framework.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Data;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using DataMaintenanceProperties = VelroLor.DataMaintenance.Properties;
using InteractivePreGeneratedViewsNamespace = InteractivePreGeneratedViews;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace VelroLor.DataMaintenance
{
  /// <summary>
  /// Most configuration properties forward to the ProjectInfo and DatabaseInfo fields. Only
  /// ProjectName, EntityIl and ProvidedQualifiedNames invalidate the entity graph, because those
  /// three are the inputs EntityGraphInfo.Create reads.
  /// </summary>
  public sealed class Migration
  {
    /// <summary>
    /// Combined with the file-control data folder path. The map is loaded on construction, and
    /// again before each seed run so that the run works on the checked-out copy.
    /// </summary>
    private const string IDENTIFIER_MAP_FILE_NAME = "Identifier.map";

    /// <summary>
    /// Stays null until ProjectName, EntityIl or ProvidedQualifiedNames is changed through this
    /// class, so anything reading .Value needs one of those set first. ResetEntityGraphInfo swaps
    /// in a new Lazy rather than mutating, which is why this field is not readonly.
    /// </summary>
    private Lazy< EntityGraphInfo > _entityGraphInfo;
    /// <summary>
    /// Keyed by table name, so repeated public CreateEntityTable calls for one table return the
    /// same instance until ClearPendingChanges empties the cache.
    /// </summary>
    private readonly SimpleCache<TableName, EntityTable> _entityTableCache;
    /// <summary>
    /// Built on first use with its parameterless constructor. The same instance both generates seed
    /// SQL and turns each seed section into executable SQL.
    /// </summary>
    private readonly Lazy<SqlServerSeedScriptGenerator> _sqlServerSeedScriptGenerator;

    #region Configuration properties

    private readonly ProjectInfo _projectInfo;
    private readonly DatabaseInfo _databaseInfo;

    /// <summary>
    /// Set only by the public constructor. The private constructor used inside the reflection
    /// AppDomain leaves it null, and that path reaches only schema generation, which never touches
    /// file control.
    /// </summary>
    private readonly IFileControl _fileControl;


    public string ProjectName
    {
      get { return _projectInfo.ProjectName; }
      set
      {
        // The equality check skips the reset when the value is unchanged, so an already built
        // graph is not thrown away.
        if ( _projectInfo.ProjectName != value )
        {
          _projectInfo.ProjectName = value;
          ResetEntityGraphInfo();
        }
      }
    }

    public string EntityIl
    {
      get { return _projectInfo.EntityIl; }
      set
      {
        if ( _projectInfo.EntityIl != value )
        {
          _projectInfo.EntityIl = value;
          ResetEntityGraphInfo();
        }
      }
    }

    /// <summary>
    /// Not a graph input, so no reset. It is read when the system rows are seeded and is stored
    /// with each deployment row.
    /// </summary>
    public bool HasSecurity
    {
      get { return _projectInfo.HasSecurity; }
      set { _projectInfo.HasSecurity = value; }
    }

    public Collection<string> ProvidedQualifiedNames
    {
      get { return _projectInfo.ProvidedQualifiedNames; }
      set
      {
        // The handler is detached while the contents are copied, so the Clear and each Add do not
        // each trigger a reset; a single reset follows the reattach.
        _projectInfo.ProvidedQualifiedNames.CollectionChanged -= ProvidedQualifiedNames_CollectionChanged;
        _projectInfo.ProvidedQualifiedNames.Clear();
        if ( value != null )
        {
          foreach ( string providedQualifiedName in value )
            _projectInfo.ProvidedQualifiedNames.Add( providedQualifiedName );
        }
        _projectInfo.ProvidedQualifiedNames.CollectionChanged += ProvidedQualifiedNames_CollectionChanged;
        ResetEntityGraphInfo();
      }
    }

    /// <summary>
    /// Any Add, Remove or Clear made directly on the exposed collection also invalidates the graph.
    /// </summary>
    private void ProvidedQualifiedNames_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e ) => ResetEntityGraphInfo();

    public string LanguageClientId
    {
      get { return _projectInfo.LanguageClientId; }
      set { _projectInfo.LanguageClientId = value; }
    }

    public string ThemeClientId
    {
      get { return _projectInfo.ThemeClientId; }
      set { _projectInfo.ThemeClientId = value; }
    }

    public string DatabaseServerName
    {
      get { return _databaseInfo.ServerName; }
      set { _databaseInfo.ServerName = value; }
    }

    public string DatabaseName
    {
      get { return _databaseInfo.DatabaseName; }
      set { _databaseInfo.DatabaseName = value; }
    }

    public string DatabaseUserId
    {
      get { return _databaseInfo.UserId; }
      set { _databaseInfo.UserId = value; }
    }

    public string DatabasePassword
    {
      get { return _databaseInfo.Password; }
      set { _databaseInfo.Password = value; }
    }

    public bool WindowsAuthentication
    {
      get { return _databaseInfo.WindowsAuthentication; }
      set { _databaseInfo.WindowsAuthentication = value; }
    }

    public DeploymentType DeploymentType
    {
      get { return _databaseInfo.DeploymentType; }
      set { _databaseInfo.DeploymentType = value; }
    }

    public int? DatabaseCommandTimeout
    {
      get { return _databaseInfo.CommandTimeout; }
      set { _databaseInfo.CommandTimeout = value; }
    }

    /// <summary>
    /// Reads the process-wide DataChangeService rather than any state of this instance.
    /// </summary>
    public bool HasPendingSeedChanges { get { return DataChangeService.Current.HasPendingChanges; } }

    #endregion

    /// <summary>
    /// Shared initialisation for both constructors. The graph starts null and is only created
    /// through ResetEntityGraphInfo.
    /// </summary>
    Migration()
    {
      _entityGraphInfo = null;
      _entityTableCache = new SimpleCache<TableName, EntityTable>();
      _sqlServerSeedScriptGenerator = new Lazy<SqlServerSeedScriptGenerator>();
    }

    /// <summary>
    /// Used only by AssemblyReflectionProxy inside a separate AppDomain. It has no file control and
    /// does not touch the identifier map.
    /// </summary>
    Migration( ProjectInfo projectInfo, DatabaseInfo databaseInfo ) : this()
    {
      _projectInfo = projectInfo;
      // Gives the project a fresh observable collection wired to the reset handler, so later edits
      // to it invalidate the graph.
      ConfigureProvidedQualifiedNames();
      _databaseInfo = databaseInfo;
    }

    public Migration( IFileControl fileControl )
      : this()
    {
      _projectInfo = new ProjectInfo();
      ConfigureProvidedQualifiedNames();
      _databaseInfo = new DatabaseInfo();

      _fileControl = fileControl;


      // GetLatestVersion is attempted only when the file is not already current. Construction
      // fails unless one of the two succeeds, so every instance starts with an up-to-date
      // identifier map loaded.
      string identifierMapFilePath = Path.Combine( _fileControl.GetDataFolderPath(), IDENTIFIER_MAP_FILE_NAME );
      if ( _fileControl.IsLatestVersion( identifierMapFilePath ) || _fileControl.GetLatestVersion( identifierMapFilePath ) )
      {
        IdentifierMapService.Current.Load( identifierMapFilePath );
      }
      else
      {
        throw new FileControlException( string.Format( "Getting latest '{0}' file failed.", IDENTIFIER_MAP_FILE_NAME ) );
      }
    }

    private void ConfigureProvidedQualifiedNames()
    {
      _projectInfo.ProvidedQualifiedNames = new ObservableCollection< string >();
      _projectInfo.ProvidedQualifiedNames.CollectionChanged += ProvidedQualifiedNames_CollectionChanged;
    }

    /// <summary>
    /// Queued rows stay pending in the global service until the next seed run or
    /// GenerateUpdateDatabaseSeedScript turns them into SQL; both then clear them.
    /// </summary>
    public void AddEntityUpdate( EntityRow entityRow )
    {
      DataChangeService.Current.AddEntityRowChange( entityRow );
    }

    public void AddEntityUpdate( IEnumerable<EntityRow> entityRows )
    {
      foreach ( EntityRow entityRow in entityRows )
        AddEntityUpdate( entityRow );
    }

    /// <summary>
    /// Drops the database and rebuilds its schema as version 1. On Azure the drop SQL is issued
    /// alone. Otherwise it is prefixed with a USE of the master database, so the connection is not
    /// sitting in the database being dropped.
    /// </summary>
    public void CreateDatabase( string sourceDllFilePath, bool optimizeDbAccess )
    {
      Guard.NullOrEmpty( sourceDllFilePath, "sourceDllFilePath" );

      string sql = string.Empty;
      if ( _databaseInfo.DeploymentType == DeploymentType.MicrosoftAzure )
      {
        sql = SqlServerSchemaScriptGenerator.GenerateDropAzureDatabaseSql( _databaseInfo.DatabaseName );
      }
      else
      {
        sql = SqlServerSchemaScriptGenerator.GenerateUseSql( DatabaseInfo.MasterDatabaseName ) + SqlServerSchemaScriptGenerator.GenerateDropDatabaseSql( _databaseInfo.DatabaseName );
      }
      // Runs on the master connection string, because the target database may not exist or is
      // about to be removed.
      SqlUtility.ExecuteSqlCommand( _databaseInfo.MasterConnectionString, sql, _databaseInfo.CommandTimeout );

      // Version 1 is treated as the initial version, so SaveDataFiles first deletes every existing
      // .dcx script from the script folder.
      UpdateDatabase( 1, sourceDllFilePath, optimizeDbAccess );
    }

    /// <summary>
    /// Runs the initial seed as version 2, then an optional DB-Generate.bat found in a Database
    /// folder two levels above the data folder. A missing folder or batch file ends the method
    /// quietly after the seed.
    /// </summary>
    public void CreateDatabase()
    {
      UpdateDatabase( 2 );

      string folderPath = Path.Combine( _fileControl.GetDataFolderPath(), "..\\..\\Database" );
      if ( !Directory.Exists( folderPath ) )
        return;

      string filePath = Path.Combine( folderPath, "DB-Generate.bat" );
      if ( !File.Exists( filePath ) )
        return;

      // Execution uses the cleansed copy with the Dmu suffix, so the original batch files are
      // never modified.
      string cleansedFilePath = CleanseBatchFile( filePath );

      try
      {
        ExecuteCommand( cleansedFilePath );
      }
      catch ( Exception ex )
      {
        throw new ApplicationException( string.Format( "Batch file execution failed ({0}).", filePath ), ex );
      }
      finally
      {
        // The Dmu copies are removed whether the batch succeeded or failed.
        DeleteDmuBatchFiles( folderPath );
      }
    }

    public void UpdateDatabase( int nextVersion, string sourceDllFilePath, bool optimizeDbAccess )
    {
      Guard.NullOrEmpty( sourceDllFilePath, "sourceDllFilePath" );

      // Nothing is done when the last recorded deployment has the same entity IL. If the database
      // or its deployment table is missing, the database IL counts as null, so a null EntityIl
      // also returns here.
      if ( DbEntityIlEquals( _projectInfo.EntityIl ) )
        return;

      // Schema generation runs in a throwaway AppDomain, so the source assembly is not left loaded
      // in this process.
      SectionedText schemaScript = GenerateSchemaScriptViaAppDomain( sourceDllFilePath );
      if ( schemaScript.IsEmpty )
        return;

      // Later sections are appended to this same script object after it has run. The saved file
      // therefore contains the comment and view-cache SQL, even though SynchronizeDatabase
      // executed only the schema part.
      DeploymentScript deploymentScript = new DeploymentScript() { Version = nextVersion, Script = schemaScript, Type = DeploymentScript.ScriptType.Schema, EntityIl = _projectInfo.EntityIl };

      {
        List<DeploymentScript> deploymentScripts = new List<DeploymentScript>() { deploymentScript };
        // The deployment row for this version is written inside SynchronizeDatabase. A failure in
        // the comment or view-cache steps below therefore leaves the version recorded but no
        // script file saved.
        SynchronizeDatabase( deploymentScripts );
      }

      string addTableCommentScript = GenerateAddTableCommentScript();
      if ( !string.IsNullOrEmpty( addTableCommentScript ) )
      {
        ScriptLog.Write( _projectInfo.ProjectName, addTableCommentScript, DeploymentScript.ScriptType.Supplement );
        // Executed directly rather than through SynchronizeDatabase, and logged separately as a
        // Supplement script.
        SqlUtility.ExecuteSqlCommand( _databaseInfo.ConnectionString, addTableCommentScript, _databaseInfo.CommandTimeout );

        //put these scripts in the main update script
        deploymentScript.Script.AddSection( addTableCommentScript );
      }

      if ( optimizeDbAccess )
      {
        // View factories are registered in a separate domain that uses the DLL's own .config file.
        // The view-cache SQL that follows is built from the live database's current view cache
        // table.
        RegisterViewFactoryViaAppDomain( sourceDllFilePath );
        deploymentScript.Script.AddSection( GenerateViewCacheSql() );
      }

      // No identifier map path is passed, so a schema run saves and checks in only the script
      // file.
      SaveDataFiles( deploymentScript, nextVersion == 1 );
    }

    /// <summary>
    /// Update the database using the existing script data.
    /// </summary>
    public void UpdateDatabase( int nextVersion )
    {
      // Declared outside the try so the finally block can dispose it even when generation fails
      // partway.
      SectionedText seedScript = null;
      string identifierMapFilePath = Path.Combine( _fileControl.GetDataFolderPath(), IDENTIFIER_MAP_FILE_NAME );
      try
      {
        // If the map exists it is refreshed and checked out. The catch undoes that checkout on any
        // failure; on success SaveDataFiles checks it back in.
        LoadIdentifierMapFile( identifierMapFilePath );
        // The true flag adds the system user row, plus a security group row when HasSecurity is
        // set, before the SQL is generated.
        seedScript = GenerateSeedScript( (nextVersion == 2) ); // version 2 is initial seed version
        DeploymentScript deploymentScript = new DeploymentScript() { Version = nextVersion, Script = seedScript, Type = DeploymentScript.ScriptType.Seed, EntityIl = _projectInfo.EntityIl };

        List<DeploymentScript> deploymentScripts = new List<DeploymentScript>() { deploymentScript };
        SynchronizeDatabase( deploymentScripts );

        // Passing the map path makes SaveIdentifierMapFile save and check in the identifier map as
        // well as the script.
        SaveDataFiles( deploymentScript, false, identifierMapFilePath );
      }
      catch ( Exception )
      {
        _fileControl.Undo( identifierMapFilePath );
        throw;
      }
      finally
      {
        // Pending changes are cleared on failure too, so a caller retrying a failed seed must
        // queue its rows again.
        ClearPendingChanges();
        if ( seedScript != null )
          seedScript.Dispose();
      }
    }



    /// <summary>
    /// Does the same generation and file steps as UpdateDatabase(int) but never touches the
    /// database: the script is only logged and saved, and no deployment row is written.
    /// </summary>
    public void GenerateUpdateDatabaseSeedScript( int nextVersion )
    {
      try
      {
        string identifierMapFilePath = Path.Combine( _fileControl.GetDataFolderPath(), IDENTIFIER_MAP_FILE_NAME );
        LoadIdentifierMapFile( identifierMapFilePath );

        DeploymentScript deploymentScript = new DeploymentScript() { Version = nextVersion, Script = GenerateSeedScript( (nextVersion == 2) ), Type = DeploymentScript.ScriptType.Seed, EntityIl = _projectInfo.EntityIl };

        ScriptLog.Write( _projectInfo.ProjectName, deploymentScript.Script, deploymentScript.Type );

        SaveDataFiles( deploymentScript, false, identifierMapFilePath );
      }
      catch ( Exception )
      {
        _fileControl.Undo( Path.Combine( _fileControl.GetDataFolderPath(), IDENTIFIER_MAP_FILE_NAME ) );
        throw;
      }
      finally
      {

        ClearPendingChanges();
      }
    }

    /// <summary>
    /// Output paths derive from the batch name. For example, C:\Db\DB-GenerateDmu.bat gives
    /// LocalApplicationData\Temp\DB-GenerateDmu.out and .err, which are passed as redirection
    /// arguments. The call blocks until the process exits.
    /// </summary>
    private static void ExecuteCommand( string filePath )
    {
      string tempFolderPath = Path.Combine( Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), "Temp" ), Path.GetFileNameWithoutExtension( filePath ) );
      string outFilePath = Path.ChangeExtension( tempFolderPath, "out" );
      string errFilePath = Path.ChangeExtension( tempFolderPath, "err" );
      Process process = Process.Start( new ProcessStartInfo( filePath ) { Arguments = string.Format( "> \"{0}\" 2> \"{1}\"", outFilePath, errFilePath ), WindowStyle = ProcessWindowStyle.Hidden, UseShellExecute = true, WorkingDirectory = Path.GetDirectoryName( filePath ) } );
      process.WaitForExit();
      int exitCode = process.ExitCode;
      // A non-zero exit code fails with the error file's text, or an empty string when no error
      // file exists.
      if ( exitCode != 0 )
      {
        string errorText = File.Exists( errFilePath ) ? File.ReadAllText( errFilePath ) : string.Empty;
        throw new ApplicationException( string.Format( "Execution of '{0}' file returned exit code {1}: {2}", filePath, exitCode, errorText ) );
      }
      process.Close();

      // Even with exit code 0, a non-empty error file counts as failure. The error file is deleted
      // only in that case.
      if ( File.Exists( errFilePath ) )
      {
        FileInfo errFileInfo = new FileInfo( errFilePath );
        if ( errFileInfo.Length > 0 )
        {
          StreamReader errStream = errFileInfo.OpenText();
          string text = errStream.ReadToEnd();
          errStream.Close();
          errFileInfo.Delete();
          throw new ApplicationException( string.Format( "Execution of '{0}' file failed.\nError log:\n{1}", filePath, text ) );
        }
      }
    }

    /// <summary>
    /// Recursively rewrites a batch file and every batch file it invokes into Dmu-suffixed copies
    /// in the same folder, and returns the path of the top-level copy.
    /// </summary>
    private static string CleanseBatchFile( string filePath )
    {
      try
      {
        string folderPath = Path.GetDirectoryName( filePath );
        string[] lines = File.ReadAllLines( filePath );
        StringWriter stringWriter = new StringWriter();
        foreach ( string line in lines )
        {
          string cleansedLine = line.Trim();
          if ( cleansedLine == string.Empty )
            continue;
          // The comparisons are upper-cased, so they ignore case. Any line whose first three
          // letters are REM is dropped, as are PAUSE and the two listed CALL lines.
          if ( cleansedLine.ToUpper() == "PAUSE" || cleansedLine.ToUpper().StartsWith( "REM" ) ||
            cleansedLine.ToUpper() == "CALL DB-Drop.bat".ToUpper() ||
            cleansedLine.ToUpper() == "CALL DB-PopulateEventProcess.bat".ToUpper() )
            continue;
          // The text after the last space is taken as a batch file relative to this folder and
          // cleansed first. For example, "CALL DB-Tables.bat" produces DB-TablesDmu.bat and is
          // written as "CALL DB-TablesDmu.bat". This check is case-sensitive.
          if ( cleansedLine.EndsWith( ".bat" ) )
          {
            int idx = cleansedLine.LastIndexOf( ' ' );
            string innerFilePath = cleansedLine.Substring( idx + 1 );
            CleanseBatchFile( Path.Combine( folderPath, innerFilePath ) );
            stringWriter.WriteLine( InjectDmuSuffixToBatchFileName( line ) );
            continue;
          }
          // Kept lines are written as read, with their original indentation, not the trimmed form.
          stringWriter.WriteLine( line );
        }
        string cleansedFilePath = InjectDmuSuffixToBatchFileName( filePath );
        File.WriteAllText( cleansedFilePath, stringWriter.ToString() );
        return cleansedFilePath;
      }
      catch ( Exception ex )
      {
        // Each failing level deletes all Dmu copies in its folder and wraps the error again, so a
        // failure in a nested file arrives wrapped once per nesting level.
        DeleteDmuBatchFiles( Path.GetDirectoryName( filePath ) );
        throw new ApplicationException( string.Format( "Error cleansing batch file {0}", filePath ), ex );
      }
    }

    /// <summary>
    /// Inserts "Dmu" before the last four characters, which are expected to be ".bat". For example,
    /// "DB-Generate.bat" becomes "DB-GenerateDmu.bat"; the same works on a whole line ending in a
    /// file name.
    /// </summary>
    private static string InjectDmuSuffixToBatchFileName( string text )
    {
      return text.Insert( text.Length - 4, "Dmu" );
    }

    private static void DeleteDmuBatchFiles( string databaseFolderPath )
    {
      // Matches any file in the top folder ending in Dmu.bat, not only those created by this run.
      foreach ( string file in Directory.GetFiles( databaseFolderPath, "*Dmu.bat", SearchOption.TopDirectoryOnly ) )
        File.Delete( file );
    }

    private void LoadIdentifierMapFile( string identifierMapFilePath )
    {
      // A missing map is not checked out. Saving later writes a new file at this path and checks
      // it in.
      if ( !File.Exists( identifierMapFilePath ) )
        return;

      // The same latest-version rule as the constructor, followed by a checkout so that the save
      // after a successful run can check the file back in.
      if ( !_fileControl.IsLatestVersion( identifierMapFilePath ) && !_fileControl.GetLatestVersion( identifierMapFilePath ) )
      {
        throw new FileControlException( string.Format( "Getting latest '{0}' failed.", identifierMapFilePath ) );
      }
      if ( !_fileControl.CheckOut( identifierMapFilePath ) )
      {
        throw new FileControlException( string.Format( "Checking out '{0}' failed.", identifierMapFilePath ) );
      }
      IdentifierMapService.Current.Load( identifierMapFilePath );
    }

    private void SaveDataFiles( DeploymentScript deploymentScript, bool isInitialVersion, string identifierMapFilePath = null )
    {
      // The map is saved and checked in before the script. A failure in the map step prevents the
      // script file from being saved.
      SaveIdentifierMapFile( identifierMapFilePath );
      SaveScriptFiles( deploymentScript, isInitialVersion );
    }

    private void SaveIdentifierMapFile( string identifierMapFilePath = null )
    {
      // The data folder is always ensured, even when no map path is given and nothing else is
      // written.
      string targetFolder = _fileControl.GetDataFolderPath();
      if ( !Directory.Exists( targetFolder ) )
        Directory.CreateDirectory( targetFolder );

      if ( identifierMapFilePath != null )
      {
        IdentifierMapService.Current.Save( identifierMapFilePath );
        if ( !_fileControl.CheckIn( identifierMapFilePath ) )
        {
          throw new FileControlException( string.Format( "Checking in '{0}' failed.", identifierMapFilePath ) );
        }
      }
    }

    private void SaveScriptFiles( DeploymentScript deploymentScript, bool isInitialVersion )
    {
      string targetFolder = _fileControl.GetScriptFolderPath();
      if ( !Directory.Exists( targetFolder ) )
        Directory.CreateDirectory( targetFolder );

      // On an initial version, every existing .dcx script is deleted first. Files that cannot be
      // checked out are skipped silently; the rest are deleted and checked in together as one
      // operation.
      if ( isInitialVersion )
      {
        if ( !_fileControl.IsLatestVersion( targetFolder ) && !_fileControl.GetLatestVersion( targetFolder ) )
        {
          throw new FileControlException( string.Format( "Getting latest '{0}' failed.", targetFolder ) );
        }
        string[] oldFilePaths = Directory.GetFiles( targetFolder, "*.dcx", SearchOption.TopDirectoryOnly );
        List<string> tasks = new List<string>();
        try
        {
          foreach ( string oldFilePath in oldFilePaths )
          {
            if ( _fileControl.CheckOut( oldFilePath ) )
            {
              if ( !_fileControl.Delete( oldFilePath ) )
              {
                throw new FileControlException( string.Format( "Deleting '{0}' for delete .dcx file operation failed.", oldFilePath ) );
              }
              tasks.Add( oldFilePath );
            }
          }
          if ( !_fileControl.CheckIn( tasks, "" ) )
          {
            throw new FileControlException( "Checking in '{0}' for delete .dcx files operation failed." );
          }
        }
        catch ( Exception )
        {
          // Any failure reverts all the .dcx paths found, not only those already checked out or
          // deleted.
          _fileControl.Undo( oldFilePaths );
          throw;
        }
      }

      // DeploymentScript.Save chooses the file name and returns the path, which is then checked in
      // on its own.
      string filePath = deploymentScript.Save( targetFolder );
      if ( !_fileControl.CheckIn( filePath ) )
      {
        throw new FileControlException( string.Format( "Checking in '{0}' failed.", filePath ) );
      }
    }

    private void UpdateDbDeploymentTable( DeploymentScript deploymentScript )
    {
      // Captures the project settings at deployment time. The qualified names are copied into a
      // new list, so later edits to the live collection do not change this record.
      DbDeployment dbDeployment = new DbDeployment()
      {
        DataChangeId = deploymentScript.DataChangeId
        ,
        DeploymentDate = DateTime.Now
        ,
        EntityIl = deploymentScript.EntityIl
        ,
        ProjectName = _projectInfo.ProjectName
        ,
        HasSecurity = _projectInfo.HasSecurity
        ,
        ProvidedQualifiedNames = new List<string>( _projectInfo.ProvidedQualifiedNames )
        ,
        Version = deploymentScript.Version
      };

      try
      {
        dbDeployment.Store( _databaseInfo );
      }
      catch ( Exception ex )
      {
        // The version in the message belongs to the script that ran but could not be recorded.
        throw new ApplicationException( string.Format( "Updating DbDeployment table failed (last successful script executed was version = {0}).", deploymentScript.Version ), ex );
      }
    }

    /// <summary>
    /// Runs each trimmed, non-empty section as its own command. The connection for each section is
    /// chosen by the most recent USE line, which carries over into later sections that have no USE
    /// of their own.
    /// </summary>
    private void ExecuteSchemaScript( SectionedText schemaScript )
    {
      // With Multiline, \s must be followed by a line end. In CRLF text "USE [Db]\r\n" matches
      // with the \r included, but a USE line ending a trimmed section has no trailing character
      // and does not match.
      Regex regex = new Regex( "^USE \\[.+\\]\\s$", RegexOptions.Compiled | RegexOptions.Multiline );
      string useStatement = string.Empty;
      foreach ( string scriptPart in schemaScript.Sections.Select( section => section.Trim() ).Where( section => !string.IsNullOrEmpty( section ) ) )
      {
        string sql;
        string connectionString;
        Match match = regex.Match( scriptPart );
        if ( match.Success )
        {
          useStatement = match.Value;
          // This is a substring test. Any USE naming a database that contains MASTER, in any case,
          // selects the master connection; there the section runs unchanged, with its USE line.
          if ( useStatement.ToUpper().Contains( "MASTER" ) )
          {
            sql = scriptPart;
            connectionString = _databaseInfo.MasterConnectionString;
          }
          else
          {
            // For the project database the USE line is taken out, because the connection string
            // already points at that database.
            sql = scriptPart.RemoveAll( useStatement );
            connectionString = _databaseInfo.ConnectionString;
          }
        }
        else
        {
          // Sections before any USE line run on the project connection.
          connectionString = useStatement.ToUpper().Contains( "MASTER" ) ? _databaseInfo.MasterConnectionString : _databaseInfo.ConnectionString;
          sql = scriptPart;
        }
        SqlUtility.ExecuteSqlCommand( connectionString, sql, _databaseInfo.CommandTimeout );
      }
    }

    private void ExecuteSeedScript( SectionedText seedScript )
    {
      using ( SectionedText sectionText = new SectionedText( seedScript.Separator ) )
      {
        int logCount = 1;
        // Each section is made executable, with the flag true for the first section. The
        // comparison is by string value, so a later section with identical text also gets true.
        foreach ( string strSectionedText in seedScript.Sections.Select( section => _sqlServerSeedScriptGenerator.Value.MakeExecutable( section, ( section == seedScript.Sections.First() ) ) ) )
        {
          sectionText.AddSection( strSectionedText );
          // Each executable section is logged under its own name, for example
          // __ExecutableSection1, then __ExecutableSection2.
          ScriptLog.Write( "__ExecutableSection" + ( logCount++ ).ToString(), strSectionedText, DeploymentScript.ScriptType.Seed );
        }
        // All executable sections are passed to SqlUtility in a single call.
        SqlUtility.ExecuteSqlCommand( _databaseInfo.ConnectionString, sectionText.Sections, _databaseInfo.CommandTimeout );
      }
    }

    /// <summary>
    /// Runs the scripts in order and stops at the first failure. For example, with versions 3, 4
    /// and 5 where 4 fails, 3 is recorded in the deployment table, the version 4 error is thrown,
    /// and 5 never runs.
    /// </summary>
    private void SynchronizeDatabase( IEnumerable<DeploymentScript> deploymentScripts )
    {
      DeploymentScript lastSuccessfulScript = null;
      ApplicationException lastException = null;
      foreach ( DeploymentScript deploymentScript in deploymentScripts )
      {
        //log in all cases so I can see what things look like when an exception is thrown
        ScriptLog.Write( _projectInfo.ProjectName, deploymentScript.Script, deploymentScript.Type );
        try
        {
          switch ( deploymentScript.Type )
          {
            case DeploymentScript.ScriptType.Schema:
              ExecuteSchemaScript( deploymentScript.Script );
              break;
            case DeploymentScript.ScriptType.Seed:
              ExecuteSeedScript( deploymentScript.Script );
              break;
          }
        }
        catch ( Exception ex )
        {
          lastException = new ApplicationException( string.Format( "Execution of {0} script (version = {1}) failed.", deploymentScript.Type, deploymentScript.Version ), ex );
          break;
        }
        lastSuccessfulScript = deploymentScript;
      }
      // The deployment row is written before rethrowing, so the recorded version matches what was
      // actually applied.
      if ( lastSuccessfulScript != null )
        UpdateDbDeploymentTable( lastSuccessfulScript );
      if ( lastException != null )
        throw lastException;
    }

    /// <summary>
    /// Clears both the global pending row changes and this instance's entity-table cache, so tables
    /// built for those rows are not reused.
    /// </summary>
    public void ClearPendingChanges()
    {
      DataChangeService.Current.ClearPendingChanges();
      _entityTableCache.Clear();
    }

    private SectionedText GenerateSchemaScriptViaAppDomain( string sourceDllFilePath )
    {
      AppDomain appDomain = AppDomainHelper.CreateAppDomain( false, null );
      try
      {
        AssemblyReflectionProxy proxy = AppDomainHelper.CreateProxy<AssemblyReflectionProxy>( appDomain );
        // The proxy builds a second Migration inside the new domain from the same project and
        // database info, and does the assembly work there.
        return proxy.GenerateSchemaScript( _projectInfo, _databaseInfo, sourceDllFilePath );
      }
      finally
      {
        // Unloading the domain in finally releases the loaded entity assembly even when generation
        // throws.
        AppDomain.Unload( appDomain );
      }
    }

    private static void RegisterViewFactoryViaAppDomain( string sourceDllFilePath )
    {
      // The domain is configured with the source DLL's .config file. AppDomainAssemblyResolve uses
      // that file's folder to locate dependencies.
      AppDomain appDomain = AppDomainHelper.CreateAppDomain( true, sourceDllFilePath + ".config" );
      appDomain.AssemblyResolve += AppDomainAssemblyResolve;
      try
      {
        AssemblyReflectionProxy proxy = AppDomainHelper.CreateProxy<AssemblyReflectionProxy>( appDomain );
        proxy.RegisterViewFactory( sourceDllFilePath );
      }
      finally
      {
        AppDomain.Unload( appDomain );
      }
    }

    private static Assembly AppDomainAssemblyResolve( object sender, ResolveEventArgs args )
    {
      // Assemblies are resolved from the folder of the domain's configuration file. Without a
      // configuration file there is no folder, and resolution is left to fail. The simple assembly
      // name is used with ".dll" appended.
      string curPath = Path.GetDirectoryName( ( (AppDomain)sender ).SetupInformation.ConfigurationFile );
      if ( curPath == null )
        return null;
      // For example, a request for "Sample.Entities, Version=..., Culture=neutral" loads
      // Sample.Entities.dll from the configuration file's folder.
      return Assembly.LoadFrom( Path.Combine( curPath, new AssemblyName( args.Name ).Name + ".dll" ) );
    }

    #region GenerateSchemaScript

    /// <summary>
    /// Generate the migration SQL script.
    /// </summary>
    private SectionedText GenerateSchemaScript( string sourceDllFilePath )
    {
      // Runs inside the proxy domain, so loading the assembly here does not pin it in the caller's
      // process.
      Assembly assembly = Assembly.LoadFrom( sourceDllFilePath );
      DbMigrationsConfiguration configuration = CreateConfiguration( assembly );
      string migrationScript;
      MigratorScriptingDecorator migrator = new MigratorScriptingDecorator( new DbMigrator( configuration ) );
      try
      {
        // With both arguments null, Entity Framework scripts every pending migration from the
        // database's current state to the latest model. Automatic migrations are enabled, so model
        // changes without an explicit migration are included.
        migrationScript = migrator.ScriptUpdate( null, null );
      }
      catch ( AutomaticDataLossException ex )
      {
        // A recovery script is logged for inspection before DataLossException is thrown; nothing
        // is executed.
        RecoverFromDataLoss( configuration );
        throw new DataLossException( "Changes resulting in data loss are not allowed.", ex );
      }
      // These tables, together with the live stored procedures, existence flag and current version
      // below, are all inputs to the SQL Server schema generator.
      IEnumerable<string> tableNamesContainingColumn = GetTableNamesContainingColumn( "ObjectId", assembly );
      Dictionary<string, string> storedProceduresSqlByName = GetStoredProcedures();
      bool dbExists = GetDbExists();
      // Returns 0 for a new database, letting the generator tell a first deployment from an
      // upgrade.
      int currentDeploymentVersion = GetCurrentDeploymentVersion();
      SqlServerSchemaScriptGenerator generator = new SqlServerSchemaScriptGenerator( _databaseInfo );
      return generator.Generate( migrationScript, tableNamesContainingColumn, storedProceduresSqlByName, dbExists, currentDeploymentVersion );
    }

    private SectionedText GenerateSeedScript( bool isInitialVersion )
    {
      // The keys are simple table names, so seeding can look up entries such as "User" and
      // "SecurityGroup" by name.
      DynamicKeyedCollection<string, TableName> systemTableNames = CreateSystemTableNames();

      if ( isInitialVersion )
      {
        AddSystemRows( systemTableNames );
      }

      const string mainEntityName = "SecurityGroup";

      // Their schemas come from the entity graph, so the graph must be available before seeding.
      List<TableName> qualifiedViewNames = new List<TableName>() { CreateTableName( "ViewAuthorization" ), CreateTableName( "ViewElementAuthorization" ), CreateTableName( "ViewBehaviorAuthorization" ) };

      return _sqlServerSeedScriptGenerator.Value.GenerateSeedScriptSql( DataChangeService.Current.GetModifiedEntityRows(), qualifiedViewNames, mainEntityName, systemTableNames );
    }

    private DynamicKeyedCollection<string, TableName> CreateSystemTableNames()
    {
      // Each provided qualified entity name is turned into a TableName keyed by its simple name.
      // The currency definition table is then added with the schema the entity graph reports for
      // it.
      DynamicKeyedCollection<string, TableName> systemTableNames = _projectInfo.ProvidedQualifiedNames.ToDynamicKeyedCollection( tableName => tableName.Name, providedQualifiedName => TableName.FromQualifiedEntityName( providedQualifiedName ) );
      AddSystemSchemaName( systemTableNames, EntityTable.CurrencyDefinitionTableName );
      return systemTableNames;
    }

    private void AddSystemSchemaName( ICollection<TableName> systemTableNames, string simpleTableName )
    {
      systemTableNames.Add( new TableName( _entityGraphInfo.Value.GetSchemaName( simpleTableName ), simpleTableName ) );
    }

    private TableName CreateTableName( string simpleTableName )
    {
      return new TableName( _entityGraphInfo.Value.GetSchemaName( simpleTableName ), simpleTableName );
    }

    /// <summary>
    /// Requires entries keyed "User" and, when HasSecurity is set, "SecurityGroup" in
    /// systemTableNames. It also needs exactly one pending YesNoQuestion row whose Description is
    /// "Yes"; Single throws on none or several.
    /// </summary>
    private void AddSystemRows( KeyedCollection<string, TableName> systemTableNames )
    {
      const string userEntityName = "User";
      EntityTable entityTable = CreateEntityTable( userEntityName, systemTableNames );

      EntityRowCollection rowCollection = DataChangeService.Current.GetModifiedEntityRows();
      Dictionary<string, object> columnNameAndData = new Dictionary<string, object>()
                    {
                        { "Username", "SampleAdmin" },
                        { "Language", _projectInfo.LanguageClientId },
                        { "Theme", _projectInfo.ThemeClientId },
                        { "Active", rowCollection.Single( row => row.EntityTable.TableName.Name == "YesNoQuestion" && (string)row["Description"] == "Yes" ).ClientId }
                    };
      if ( _projectInfo.HasSecurity )
      {
        const string securityGroupEntityName = "SecurityGroup";
        EntityTable securityGroupEntityTable = CreateEntityTable( securityGroupEntityName, systemTableNames );
        Dictionary<string, object> securityGroupData = new Dictionary<string, object>() { { "Description", "PrimeMover" } };
        // The group row is queued first, and its ClientId goes into the user's SecurityGroups
        // value as a one-item list of strings.
        EntityRow securityGroupRow = AddSystemRow( securityGroupEntityTable, securityGroupData );

        // Put the Entity Row's ID value in a List of string.
        List<string> entityRows = new List<string>() { securityGroupRow.ClientId };
        columnNameAndData.Add( "SecurityGroups", entityRows );
      }

      AddSystemRow( entityTable, columnNameAndData );
    }

    /// <summary>
    /// Unlike the public overloads, this builds a new EntityTable each time and bypasses the cache.
    /// </summary>
    private EntityTable CreateEntityTable( string entityName, KeyedCollection<string, TableName> systemTableNames )
    {
      TableName qualifiedName = systemTableNames[entityName];
      return new EntityTable( qualifiedName, _entityGraphInfo.Value.FindEntityInfo( qualifiedName.ToString() )/* no SpecialEntityTableInfo for these tables */, this );
    }

    private EntityRow AddSystemRow( EntityTable entityTable, Dictionary<string, object> data )
    {
      // Each system row gets a fresh GUID string as its client id, is marked Insert, and is queued
      // in the global pending changes.
      EntityRow entityRow = entityTable.NewRow( Guid.NewGuid().ToString() );
      foreach ( KeyValuePair<string, object> namedValue in data )
        entityRow[ namedValue.Key ] = namedValue.Value;
      entityRow.Operation = RowOperation.Insert;
      AddEntityUpdate( entityRow );
      return entityRow;
    }

    private static void RegisterViewFactory( string sourceDllFilePath )
    {
      Assembly sourceAssembly = Assembly.LoadFrom( sourceDllFilePath );
      // Single throws unless the assembly contains exactly one type named EventRegistration.
      Type eventRegistrationType = sourceAssembly.GetTypes().Single( type => type.Name == "EventRegistration" );
      // Use auto-generated code in supporting assembly to register view factories.
      ReflectionInvocator.InvokeMethod( eventRegistrationType, "Load", new object[] { 1 }, null, false );
    }

    #endregion

    #region SchemaScriptHelpers

    /// <summary>
    /// Create the migration configuration object.
    /// </summary>
    private DbMigrationsConfiguration CreateConfiguration( Assembly assembly )
    {
      // Single requires exactly one DbMigrationsConfiguration type. CreateInstance uses its public
      // parameterless constructor.
      Type dbMigrationsConfigurationType = assembly.GetTypes().Single( type => typeof( DbMigrationsConfiguration ).IsAssignableFrom( type ) );
      DbMigrationsConfiguration dbMigrationsConfiguration = (DbMigrationsConfiguration)assembly.CreateInstance( dbMigrationsConfigurationType.FullName );
      if ( dbMigrationsConfiguration != null )
      {
        // Only a type whose direct base is DbContext qualifies, and there must be exactly one;
        // indirect subclasses are not matched.
        dbMigrationsConfiguration.ContextType = assembly.GetTypes().Single( type => type.BaseType == typeof( DbContext ) );
        dbMigrationsConfiguration.MigrationsAssembly = assembly;
        // Migrations target the project database through the SqlClient provider, not the master
        // database.
        dbMigrationsConfiguration.TargetDatabase = new DbConnectionInfo( _databaseInfo.ConnectionString, "System.Data.SqlClient" );
        dbMigrationsConfiguration.AutomaticMigrationsEnabled = true;
        dbMigrationsConfiguration.AutomaticMigrationDataLossAllowed = true;
      }
      return dbMigrationsConfiguration;
    }

    /// <summary>
    /// Get the TableNames containing the specific column.
    /// </summary>
    private static IEnumerable<string> GetTableNamesContainingColumn( string propertyName, Assembly assembly )
    {
      // Selects concrete, non-History types that have the property and a sibling type named with a
      // History suffix. For example, Orders.Order with ObjectId and Orders.OrderHistory yields
      // Order as a bracketed schema-qualified name, with the schema built from its namespace.
      Type[] types = assembly.GetTypes();
      // Get the tables containing the specific column
      return types.Where( type => !type.IsAbstract
                && !type.Name.EndsWith( "History" )
                && type.GetProperty( propertyName ) != null
                && types.Any( targetType => targetType.FullName == type.FullName + "History" )
      ).Select( type => new TableName( TableName.BuildSchemaName( type.Namespace ), type.Name ).ToBracketedString() );
    }

    private string GenerateAddTableCommentScript()
    {
      using ( CodeWriter codeWriter = new CodeWriter() )
      {
        // Emits one MS_Description extended property per entity with a non-empty description. The
        // result is an empty string when no entity has one, and the caller then skips the step.
        foreach ( EntityInfo entityInfo in _entityGraphInfo.Value.EnumerateEntityInfos().Where( entityInfo => !string.IsNullOrEmpty( entityInfo.Description ) ) )
        {
          codeWriter.Write( SqlServerSchemaScriptGenerator.GenerateAddExtendedPropertySql( entityInfo.SchemaName, entityInfo.EntityName, "MS_Description", entityInfo.Description ) );
        }
        return codeWriter.ToString();
      }
    }

    private string GenerateViewCacheSql()
    {
      // Only the schema and table names of the view cache are read from this context.
      var viewCacheContext = new InteractivePreGeneratedViewsNamespace.DatabaseViewCacheContext( new System.Data.SqlClient.SqlConnection( _databaseInfo.ConnectionString ), null, null );
      string viewCacheTable = string.Format( "[{0}].[{1}]", viewCacheContext.SchemaName, viewCacheContext.TableName );
      using ( CodeWriter codeWriter = new CodeWriter() )
      {
        codeWriter.WriteLine( SqlServerScriptGenerator.BuildComment( "ViewChache table" ) );
        codeWriter.WriteLine();

        // Column and index-column metadata come from the live table. They are ordered by ordinal
        // so the generated table definition keeps the column order.
        IEnumerable<DataRow> columnDataRows = OrderDataRowsByOrdinalPosition( SqlUtility.Schema.ExecuteColumnsSchemaQuery( _databaseInfo.ConnectionString, null, viewCacheContext.SchemaName, viewCacheContext.TableName, null ).Rows );
        IEnumerable<DataRow> indexColumnDataRows = OrderDataRowsByOrdinalPosition( SqlUtility.Schema.ExecuteIndexColumnsSchemaQuery( _databaseInfo.ConnectionString, null, viewCacheContext.SchemaName, viewCacheContext.TableName, null, null ).Rows );
        codeWriter.WriteLine( SqlServerSchemaScriptGenerator.GenerateCreateViewCacheTableSql( viewCacheContext.SchemaName, viewCacheContext.TableName, columnDataRows, indexColumnDataRows ) );

        string selectTableSql = SqlServerScriptGenerator.GenerateSelectSingleTableSql( viewCacheTable, null );
        // The current rows of the view cache table become update statements, so the script carries
        // the database's cached views to other environments.
        DataTable dataTable = SqlUtility.ExecuteSqlQuery( _databaseInfo.ConnectionString, selectTableSql, _databaseInfo.CommandTimeout );

        codeWriter.WriteLine( SqlServerSchemaScriptGenerator.GenerateUpdateViewCacheSql( viewCacheContext.SchemaName, viewCacheContext.TableName, dataTable.Rows ) );

        return codeWriter.ToString();
      }
    }

    private static IEnumerable<DataRow> OrderDataRowsByOrdinalPosition( DataRowCollection dataRows )
    {
      DataRow[] mapDataRows = new DataRow[ dataRows.Count ];
      // Each row goes to slot ORDINAL_POSITION - 1. For example, positions 1, 2 and 3 fill slots
      // 0, 1 and 2. Positions must be boxed ints running from 1 to the row count without gaps; a
      // larger position throws, and a duplicate leaves a null slot.
      foreach ( DataRow dataRow in dataRows )
        mapDataRows[ (int)dataRow[ "ORDINAL_POSITION" ] - 1 ] = dataRow;
      return mapDataRows;
    }

    /// <summary>
    /// Get the stored procedures according to the database version
    /// </summary>
    private static Dictionary<string, string> GetStoredProcedures()
    {
      // Get the criteria of the stored procedures
      IEnumerable<string> criterion = typeof( DataMaintenanceProperties.Resources ).GetProperties( BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.NonPublic )
                                                                                   .Where( property => property.Name.StartsWith( "SP_" ) ).Select( property => property.Name ).ToList();

      // Create the stored procedures
      return criterion.ToDictionary( storedProcedureResourceName => storedProcedureResourceName.RemoveFirst( "SP_" ),
        storedProcedureResourceName => DataMaintenanceProperties.Resources.ResourceManager.GetString( storedProcedureResourceName ) );
    }

    #endregion

    public bool GetDbExists()
    {
      // Queries master for a database with this name; exactly one matching row means it exists.
      string sql = SqlServerScriptGenerator.GenerateSelectDatabaseTableSql();
      List<DatabaseValue> databaseValues = new List<DatabaseValue>()
      {
        new DatabaseValue( "DatabaseName", DatabaseValueType.Text, _databaseInfo.DatabaseName )
      };
      DataTable dataTable = SqlUtility.ExecuteSqlQuery( _databaseInfo.MasterConnectionString, sql, databaseValues, _databaseInfo.CommandTimeout );
      if ( dataTable == null )
        throw new ApplicationException( string.Format( "Looking for database {0} failed.", _databaseInfo.DatabaseName ) );
      return dataTable.Rows.Count == 1;
    }

    public bool GetDbDeploymentTableExists()
    {
      string sql = SqlServerScriptGenerator.GenerateSelectTableTableSql();
      List<DatabaseValue> databaseValues = new List<DatabaseValue>()
      {
        new DatabaseValue( "TableName", DatabaseValueType.Text, DbDeployment.TableName )
      };
      // Uses the project connection string, so callers check GetDbExists first; the &&
      // short-circuits when the database is missing.
      DataTable dataTable = SqlUtility.ExecuteSqlQuery( _databaseInfo.ConnectionString, sql, databaseValues, _databaseInfo.CommandTimeout );
      if ( dataTable == null )
        throw new ApplicationException( string.Format( "Looking for table {0} failed.", DbDeployment.TableName ) );
      return dataTable.Rows.Count == 1;
    }

    public int GetCurrentDeploymentVersion()
    {
      // Stays 0 when the database, the deployment table or any deployment row is missing.
      int currentVersion = 0;
      if ( GetDbExists() && GetDbDeploymentTableExists() )
      {
        DbDeployment lastVersion = DbDeployment.LoadLastVersion( _databaseInfo );
        if ( lastVersion != null )
          currentVersion = lastVersion.Version;
      }
      return currentVersion;
    }

    /// <summary>
    /// Get the TableNames having data change.
    /// </summary>
    public IEnumerable<TableName> GetTableNamesWithPendingDataChange()
    {
      return DataChangeService.Current.GetTableNamesWithPendingChange();
    }

    /// <summary>
    /// Compares two EntityIls and returns a Boolean indicating if the ILs are equal
    /// </summary>
    /// <param name="entityIl1">The first IL</param>
    /// <param name="entityIl2">The second IL</param>
    public static bool EntityIlEquals( string entityIl1, string entityIl2 )
    {
      // Ordinal string equality, so two nulls compare equal.
      return entityIl1 == entityIl2;
    }

    /// <summary>
    /// Checks the database ENTITYIL vs the assembly's ENTITYIL and returns a value indicating if the two ILs are equal
    /// </summary>
    /// <param name="entityIl">The ENTITYIL to compare against the database</param>
    public bool DbEntityIlEquals( string entityIl )
    {
      // Stays null when there is no database, no deployment table or no deployment row. It then
      // equals only a null entity IL.
      string dbEntityIl = null;
      if ( GetDbExists() && GetDbDeploymentTableExists() )
      {
        DbDeployment lastVersion = DbDeployment.LoadLastVersion( _databaseInfo );
        if ( lastVersion != null )
          dbEntityIl = lastVersion.EntityIl;
      }
      return EntityIlEquals( dbEntityIl, entityIl );
    }

    /// <summary>
    /// Create an EntityTable given a table's schema and table name.
    /// </summary>
    public EntityTable CreateEntityTable( string schemaName, string tableName )
    {
      // Both public overloads go through the cache, so repeated calls for one table return the
      // same instance.
      return CreateEntityTable( new TableName( schemaName, tableName ) );
    }

    public EntityTable CreateEntityTable( TableName tableName )
    {
      return CreateEntityTable( tableName, _entityGraphInfo.Value.FindEntityInfo( tableName.ToString() )/* no SpecialEntityTableInfo for these tables */ );
    }

    /// <summary>
    /// Create an EntityTable given a SpecialEntityTableInfo.
    /// </summary>
    public EntityTable CreateEntityTable( SpecialEntityTableInfo specialEntityTableInfo )
    {
      // The entity info is looked up from the special table info rather than from the table name.
      return CreateEntityTable( specialEntityTableInfo.TableName, _entityGraphInfo.Value.FindEntityInfo( specialEntityTableInfo ) );
    }

    private EntityTable CreateEntityTable( TableName tableName, EntityInfo entityInfo )
    {
      // The factory runs only on a cache miss. A later call for the same table name returns the
      // first instance, even when a different entity info is passed.
      return _entityTableCache.ObtainItem( tableName, () => { return new EntityTable( tableName, entityInfo, this ); } );
    }

    private void ResetEntityGraphInfo()
    {
      // A Lazy that has not yet been evaluated is kept, because it reads _projectInfo only when
      // first used and so already sees the latest settings.
      if ( _entityGraphInfo == null || _entityGraphInfo.IsValueCreated )
        _entityGraphInfo = new Lazy<EntityGraphInfo>( () => { return EntityGraphInfo.Create( _projectInfo.EntityIl, _projectInfo.ProjectName, _projectInfo.ProvidedQualifiedNames ); } );
    }

    /// <summary>
    /// Re-scripts the migration with data loss allowed, only to log what would have run. The
    /// script, or the chained exception messages if scripting fails, is written under __DataLoss,
    /// and the flag is left false afterwards.
    /// </summary>
    private static void RecoverFromDataLoss( DbMigrationsConfiguration configuration )
    {
      configuration.AutomaticMigrationDataLossAllowed = true;
      MigratorScriptingDecorator migrator = new MigratorScriptingDecorator( new DbMigrator( configuration ) );
      string migrationScript = null;
      try
      {
        migrationScript = migrator.ScriptUpdate( null, null );
      }
      catch ( Exception ex )
      {
        migrationScript = "Recovery from data loss exception failed:" + Environment.NewLine;
        while ( ex != null )
        {
          // Messages from the exception and each inner exception are concatenated with no
          // separator between them.
          migrationScript += ex.Message;
          ex = ex.InnerException;
        }
      }
      finally
      {
        configuration.AutomaticMigrationDataLossAllowed = false;
        // log in all cases so I can see what things look like when an exception is thrown
        ScriptLog.Write( "__DataLoss", migrationScript, DeploymentScript.ScriptType.Schema );
      }
    }

    /// <summary>
    /// Derives from MarshalByRefObject, so calls from the main domain execute inside the domain
    /// where the proxy was created, and the assembly loads happen there.
    /// </summary>
    [Serializable]
    private class AssemblyReflectionProxy : MarshalByRefObject
    {
      public SectionedText GenerateSchemaScript( ProjectInfo projectInfo, DatabaseInfo databaseInfo, string dllFilePath )
      {
        // The private constructor is used here, so no file control or identifier map work happens
        // inside the separate domain.
        Migration generator = new Migration( projectInfo, databaseInfo );
        return generator.GenerateSchemaScript( dllFilePath );
      }

      public void RegisterViewFactory( string dllFilePath )
      {
        Migration.RegisterViewFactory( dllFilePath );
      }
    }
  }
}
