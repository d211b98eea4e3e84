/*
 * Builds, as one string, the C# source of an "Enumeration Support" region for an entity whose
 * fixed values are declared in the grammar. The first line of each value declaration acts as the
 * key: its property name names the FindBy, CreateFrom and Instantiate parameters, and its value
 * becomes a lookup property and a switch case. Writing the lookup properties fills two static
 * dictionaries of per-value class overrides. Writing FindBy stores the key parameter name in a
 * static field. The Instantiate writers read both, so they must run after those two steps. Writers
 * indent from a copy of the source code context, so the caller's indentation stays as it was.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
  {
  /// <summary>
  /// All members are static, and the three static fields carry state from one step of
  /// GenerateSource to later steps, so the generated text depends on the order of calls in
  /// GenerateSource.
  /// </summary>
  public class EnumerationSupportWriter
    {
    /// <summary>
    /// One value-specific replacement class: Name is the key value without quotes, used as a string
    /// case label in a generated Instantiate method, and MapPath is the qualified class name that
    /// case instantiates.
    /// </summary>
    private struct MapOverride
      {
      public string Name { get; set; }
      public string MapPath { get; set; }
      }
    /// <summary>
    /// ToCamelCase form of the key property name, set by WriteEnumerationFindByMethod and reused as
    /// the parameter name of every generated Instantiate method; it keeps its value until the next
    /// FindBy write.
    /// </summary>
    private static string _findByParameterName;
    /// <summary>
    /// Keyed by an enumeration entity map's CreateInstanceMethodName; each list holds, in
    /// declaration order, the values that name their own class for that map.
    /// </summary>
    private static Dictionary < string, List < MapOverride > > _namedEntityMapOverrides;
    /// <summary>
    /// Keyed by a process map's BaseProcessName; filled while lookup properties are written and
    /// read when the Instantiate methods for processes are written.
    /// </summary>
    private static Dictionary < string, List < MapOverride > > _namedProcessMapOverrides;

    /// <summary>
    /// Writes the parts into a StringWriter in a fixed order and returns the text.
    /// WriteEnumerationFindByMethod and the writers after it call First() on the value
    /// declarations, so a data values block with no values throws InvalidOperationException and
    /// nothing is returned.
    /// </summary>
    public static string GenerateSource( SourceCodeContext sourceCodeContext, DataValuesDeclarationNode dataValuesDeclarationNode, string accessModifier, IEnumerable < ProcessMapNode > processMapNodes, IEnumerable < ProcessMapNode > baseProcessMapNodes, IEnumerable < EnumerationEntityMapNode > enumerationEntityMapNodes )
      {
      var cSharpOutput = new StringWriter();

      WriteOpenRegion( cSharpOutput, sourceCodeContext );
      WriteEnumerationSupportDeclaration( cSharpOutput, sourceCodeContext, accessModifier );
      // Must come before the Instantiate writers, because it resets and fills the two override
      // dictionaries they read.
      WriteEnumerationLookupMethods( cSharpOutput, sourceCodeContext, dataValuesDeclarationNode.DataValuesDeclarationBodyNode.ValueAssignmentDeclarationNodes, accessModifier );
      // Must also precede the Instantiate writers, which name their parameter from the
      // _findByParameterName set here.
      WriteEnumerationFindByMethod( cSharpOutput, sourceCodeContext, dataValuesDeclarationNode.DataValuesDeclarationBodyNode.ValueAssignmentDeclarationNodes, accessModifier );
      WriteCreateFromDescription( cSharpOutput, sourceCodeContext, dataValuesDeclarationNode.DataValuesDeclarationBodyNode.ValueAssignmentDeclarationNodes.ToList() );
      WriteGetEnumerationTextValueMethod( cSharpOutput, sourceCodeContext, dataValuesDeclarationNode.DataValuesDeclarationBodyNode.ValueAssignmentDeclarationNodes );
      WriteInstantiateBaseProcessMethods( cSharpOutput, sourceCodeContext, baseProcessMapNodes );
      WriteInstantiateProcessMethods( cSharpOutput, sourceCodeContext, processMapNodes );
      WriteInstantiateEnumerationEntityMethods( cSharpOutput, sourceCodeContext, enumerationEntityMapNodes );
      WriteCloseRegion( cSharpOutput, sourceCodeContext );

      return cSharpOutput.ToString();
      }

    /// <summary>
    /// Emits a private static factory that builds an entity from its key value without touching
    /// storage. The object is created with the key property set, then a switch on the key assigns
    /// Id and the remaining properties; an unknown key reaches the default case, which throws
    /// ApplicationException.
    /// </summary>
    public static void WriteCreateFromDescription( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List < ValueAssignmentDeclarationNode > valueAssignmentDeclarationNodes )
      {
      var createFromSourceCodeContext = sourceCodeContext.CreateCopy();
      // The key property comes from the first line of the first value, while each case label comes
      // from each value's own first line, so every value's first line is expected to set this same
      // property.
      var assignFrom = valueAssignmentDeclarationNodes.First().ValueAssignmentDeclarationBodyNode.ValueAssignmentDeclarationLineNodes.First().PropertyName;
      // Joining the entity name and the key property keeps the parameter distinct from the local
      // variable, which uses the ToCamelCase entity name alone.
      var entityInstanceName = createFromSourceCodeContext.CurrentEntityName.ToCamelCase() + assignFrom;

      // {{ and }} are string.Format escapes that produce single braces; lines written with no
      // format arguments, such as "};" or "try {", are not formatted and use single braces.
      cSharpOutput.WriteLine( string.Empty.PadLeft( createFromSourceCodeContext.CurrentIndentationAmount ) + "private static {0} CreateFrom{1}( string {2} ) {{", createFromSourceCodeContext.CurrentEntityName, assignFrom, entityInstanceName );
      createFromSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( createFromSourceCodeContext.CurrentIndentationAmount ) + "var {0} = new {1} {{", createFromSourceCodeContext.CurrentEntityName.ToCamelCase(), createFromSourceCodeContext.CurrentEntityName );
      createFromSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( createFromSourceCodeContext.CurrentIndentationAmount ) + "{0} = {1}", assignFrom, entityInstanceName );
      createFromSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( createFromSourceCodeContext.CurrentIndentationAmount ) + "};" );

      // Ids come from this counter in declaration order, so the third declared value gets Id = 3
      // whatever Id it may have in storage.
      var i = 1;
      cSharpOutput.WriteLine( string.Empty.PadLeft( createFromSourceCodeContext.CurrentIndentationAmount ) + "switch ( {0} ) {{", entityInstanceName );

      createFromSourceCodeContext.IncreaseTab();
      foreach ( var valueAssignmentDeclarationNode in valueAssignmentDeclarationNodes )
        {
        // The value is written unchanged, quotes included, so it forms a string literal case label
        // that matches the string parameter.
        cSharpOutput.WriteLine( string.Empty.PadLeft( createFromSourceCodeContext.CurrentIndentationAmount ) + "case {0}:", valueAssignmentDeclarationNode.ValueAssignmentDeclarationBodyNode.ValueAssignmentDeclarationLineNodes.First().PropertyValue );
        createFromSourceCodeContext.IncreaseTab();
        cSharpOutput.WriteLine( string.Empty.PadLeft( createFromSourceCodeContext.CurrentIndentationAmount ) + "{0}.Id = {1};", createFromSourceCodeContext.CurrentEntityName.ToCamelCase(), i++ );

        // Skip(1) leaves out the key line, which the object initializer has already set; each
        // remaining line becomes an assignment with its value copied as written.
        foreach ( var valueAssignmentLineDeclarationNode in valueAssignmentDeclarationNode.ValueAssignmentDeclarationBodyNode.ValueAssignmentDeclarationLineNodes.Skip( 1 ) ) {
          cSharpOutput.WriteLine( string.Empty.PadLeft( createFromSourceCodeContext.CurrentIndentationAmount ) + "{0}.{1} = {2};", createFromSourceCodeContext.CurrentEntityName.ToCamelCase(), valueAssignmentLineDeclarationNode.PropertyName, valueAssignmentLineDeclarationNode.PropertyValue );
         }

        cSharpOutput.WriteLine( string.Empty.PadLeft( createFromSourceCodeContext.CurrentIndentationAmount ) + "break;" );
        createFromSourceCodeContext.DecreaseTab();
        }

      // The generated message puts the parameter name in the format text and passes the
      // parameter's value as the argument, so a parameter colorCode holding XYZ gives "Error:
      // Unknown colorCode [XYZ]."
      cSharpOutput.WriteLine( string.Empty.PadLeft( createFromSourceCodeContext.CurrentIndentationAmount ) + "default:" );
      createFromSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( createFromSourceCodeContext.CurrentIndentationAmount ) + "var message = string.Format( \"Error: Unknown {0} [{{0}}].\", {0});", entityInstanceName );
      cSharpOutput.WriteLine( string.Empty.PadLeft( createFromSourceCodeContext.CurrentIndentationAmount ) + "throw new ApplicationException( message );" );
      createFromSourceCodeContext.DecreaseTab();
      // Two DecreaseTab calls step back from the default body and the case-label level to the
      // method body, where the switch's closing brace and the return are written.
      createFromSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( createFromSourceCodeContext.CurrentIndentationAmount ) + "}" );

      cSharpOutput.WriteLine( string.Empty.PadLeft( createFromSourceCodeContext.CurrentIndentationAmount ) + "return {0};", createFromSourceCodeContext.CurrentEntityName.ToCamelCase() );
      createFromSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( createFromSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();
      }

    private static void WriteOpenRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
      {
      cSharpOutput.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region Enumeration Support" );
      cSharpOutput.WriteLine();
      }

    /// <summary>
    /// Declares the flag that the generated FindBy passes to AcquireLock and ReleaseLock, and the
    /// {Entity}Ids map from key value to Id that FindBy fills on first lookup. accessModifier is
    /// written after "private", so it adds a modifier rather than replacing the access keyword.
    /// </summary>
    private static void WriteEnumerationSupportDeclaration( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string accessModifier )
      {
      cSharpOutput.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "private static int _isLockAcquired;" );
      cSharpOutput.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "private {0} readonly Dictionary<string, int> {1}Ids = new Dictionary<string, int>();", accessModifier, sourceCodeContext.CurrentEntityName );
      cSharpOutput.WriteLine();
      }

    /// <summary>
    /// Both override dictionaries start empty on every call, so overrides registered for an earlier
    /// entity do not carry over. One lookup property is then written per value, each followed by a
    /// blank line.
    /// </summary>
    private static void WriteEnumerationLookupMethods( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, IEnumerable < ValueAssignmentDeclarationNode > valueAssignmentDeclarationNodes, string accessModifier )
      {
      // process variable property has process name as key with list of variable names and class names as value
      _namedProcessMapOverrides = new Dictionary < string, List < MapOverride > >();
      // entity variable property has entity name as key with list of variable names and class names as value
      _namedEntityMapOverrides = new Dictionary < string, List < MapOverride > >();

      foreach ( var valueAssignmentDeclarationNode in valueAssignmentDeclarationNodes )
        {
        WriteEnumerationLookupMethod( cSharpOutput, sourceCodeContext, valueAssignmentDeclarationNode.ValueAssignmentDeclarationBodyNode.ValueAssignmentDeclarationLineNodes, accessModifier );
        cSharpOutput.WriteLine();
        }
      }

    /// <summary>
    /// Writes one read-only property per value and registers that value's process and entity map
    /// overrides. The getter calls the generated FindBy with the quoted key literal, so reading the
    /// property takes the same path as a direct lookup.
    /// </summary>
    private static void WriteEnumerationLookupMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List < ValueAssignmentDeclarationLineNode > valueAssignmentDeclarationLineNodes, string accessModifier )
      {
      // Get property value
      var lookupName = valueAssignmentDeclarationLineNodes.First().PropertyValue.RemoveQuotes();
      // Remove any ' '
      lookupName = lookupName.Replace( " ", string.Empty );

      // The format slots are reordered: {2} is the modifier, {0} the entity type and {1} the name.
      // A key value of "Not Applicable" gives a property named NotApplicable.
      cSharpOutput.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {2} {0} {1} {{", sourceCodeContext.CurrentEntityName, lookupName, accessModifier );

      var context = sourceCodeContext.CreateCopy();
      context.IncreaseTab();

      // The key property name picks which FindBy method the getter calls. It matches the name
      // WriteEnumerationFindByMethod derives from the first value.
      var by = valueAssignmentDeclarationLineNodes.First().PropertyName;

      // Write method
      cSharpOutput.WriteLine( string.Empty.PadLeft( context.CurrentIndentationAmount ) + "get {{ return FindBy{0}( {1} ); }}", by, valueAssignmentDeclarationLineNodes.First().PropertyValue );
      context.DecreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( context.CurrentIndentationAmount ) + "}" );

      // Register ProcessMapNode overrides
      foreach ( var valueAssignmentLineDeclarationNode in valueAssignmentDeclarationLineNodes.Where( valueAssignmentDeclarationLineNode => valueAssignmentDeclarationLineNode.ProcessMapNode != null ) ) {
        // The override is filed under the base process name, so WriteInstantiateProcessMethod can
        // match it to the process map node with that base name. Its name keeps any spaces because
        // the generated switch compares it with the raw key string.
        var className = valueAssignmentLineDeclarationNode.ProcessMapNode.ProcessQualifiedNameNode.ProcessSpecificQualifiedName;
        AddNamedProcessMapOverride( valueAssignmentLineDeclarationNode.ProcessMapNode.BaseProcessName, valueAssignmentDeclarationLineNodes.First().PropertyValue.RemoveQuotes(), className );
        }

      // Register EnumerationEntityMapNode overrides
      foreach ( var valueAssignmentLineDeclarationNode in valueAssignmentDeclarationLineNodes.Where( valueAssignmentDeclarationLineNode => valueAssignmentDeclarationLineNode.EnumerationEntityMapNode != null ) ) {
        // Filed under the create-instance method name, the same key
        // WriteInstantiateEnumerationEntityMethods looks up.
        var className = valueAssignmentLineDeclarationNode.EnumerationEntityMapNode.QualifiedNameNode.ModelSpecificQualifiedName;
        AddNamedEntityMapOverride( valueAssignmentLineDeclarationNode.EnumerationEntityMapNode.CreateInstanceMethodName, valueAssignmentDeclarationLineNodes.First().PropertyValue.RemoveQuotes(), className );
        }
      }

    /// <summary>
    /// Appends to the list for processName and creates the list on first use. Entries keep
    /// declaration order, and repeated names are not merged.
    /// </summary>
    private static void AddNamedProcessMapOverride( string processName, string overrideName, string fullyQualifiedName ) {
      var namedProcessOverride = new MapOverride { Name = overrideName, MapPath = fullyQualifiedName };

      // Check if processName does not exist
      if ( !_namedProcessMapOverrides.ContainsKey( processName ) ) {
        _namedProcessMapOverrides.Add( processName, new List < MapOverride > {namedProcessOverride} );
        return;
        }

      // Override exists, add to list
      _namedProcessMapOverrides[processName].Add( namedProcessOverride );
      }

    private static void AddNamedEntityMapOverride( string entityName, string overrideName, string fullyQualifiedName ) {
      var namedEntityOverride = new MapOverride { Name = overrideName, MapPath = fullyQualifiedName };

      // Check if entityName does not exist
      if ( !_namedEntityMapOverrides.ContainsKey( entityName ) ) {
        _namedEntityMapOverrides.Add( entityName, new List < MapOverride > {namedEntityOverride} );
        return;
        }

      // Override exists, add to list
      _namedEntityMapOverrides[entityName].Add( namedEntityOverride );
      }

    /// <summary>
    /// Emits the public FindBy method that resolves a key value to an entity. With a repository,
    /// the method tries the enumeration cache first. On a miss it maps the key to an Id through
    /// {Entity}Ids, filling that map from QueryAll on first use, then loads the entity and caches
    /// it. A SqlException falls back to CreateFrom. Without a repository it only calls CreateFrom.
    /// Both variants share the final catch-all and the finally that calls ReleaseLock.
    /// </summary>
    private static void WriteEnumerationFindByMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, IEnumerable < ValueAssignmentDeclarationNode > valueAssignmentDeclarationNodes, string accessModifier )
      {
      var writeSourceCodeContext = sourceCodeContext.CreateCopy();
      var by = valueAssignmentDeclarationNodes.First().ValueAssignmentDeclarationBodyNode.ValueAssignmentDeclarationLineNodes.First().PropertyName;
      // Stored in the static field so the Instantiate writers, which run later, name their
      // parameter the same way.
      _findByParameterName = by.ToCamelCase();
      cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} FindBy{2}( string {3} ) {{", accessModifier, sourceCodeContext.CurrentEntityName, by, _findByParameterName );
      writeSourceCodeContext.IncreaseTab();

      // YesNoQuestion returns null for an empty key
      if ( sourceCodeContext.CurrentEntityName == "YesNoQuestion" ) {
        // Written before the try, so for this entity a null or empty key returns before
        // AcquireLock is called.
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "if( string.IsNullOrEmpty( {0} ) ) {{", _findByParameterName );
        writeSourceCodeContext.IncreaseTab();
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
        writeSourceCodeContext.DecreaseTab();
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

      // Write find method
      if ( writeSourceCodeContext.Build.GenerateRepository ) {
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "try {" );
        writeSourceCodeContext.IncreaseTab();
        // Called first inside the try, so the finally runs on every exit after it, including the
        // early return from the cache.
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "AcquireLock( ref _isLockAcquired );" );

        // The out var declared in the if condition stays in scope for the else block in C#, so
        // later generated lines assign to it rather than declare it again.
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "if ( EnumerationCacheManager.Instance.TryGet<{0}>( \"{0}\", {1}, out var {2} ) ) {{", sourceCodeContext.CurrentEntityName, _findByParameterName, sourceCodeContext.CurrentEntityName.ToCamelCase() );
        writeSourceCodeContext.IncreaseTab();
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "return {0};", sourceCodeContext.CurrentEntityName.ToCamelCase() );
        writeSourceCodeContext.DecreaseTab();
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "}" );

        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "else {" );
        writeSourceCodeContext.IncreaseTab();

        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "if ( !{0}Ids.ContainsKey( {1} ) ) {{", sourceCodeContext.CurrentEntityName, _findByParameterName );
        writeSourceCodeContext.IncreaseTab();
        // Single throws InvalidOperationException if no row or more than one row matches the key.
        // That is not a SqlException, so the catch-all wraps it.
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "{0}Ids.Add( {1}, QueryAll().Single( currentItem => currentItem.{2} == {1} ).Id );", sourceCodeContext.CurrentEntityName, _findByParameterName, by );
        writeSourceCodeContext.DecreaseTab();
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "}" );

        // This entity gets an extra lookup after its Id is known and before the load. The
        // generated code assigns currencyDefinition, relying on the variable the out var above
        // declares from the entity name.
        if ( sourceCodeContext.CurrentEntityName == "CurrencyDefinition" ) {
          cSharpOutput.WriteLine();
          cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "if ( HistoryCloneManager.TryGetCurrencyDefinition( {0}, out currencyDefinition ) ) {{", _findByParameterName );
          writeSourceCodeContext.IncreaseTab();
          cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "return currencyDefinition;");
          writeSourceCodeContext.DecreaseTab();
          cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "}" );
          cSharpOutput.WriteLine();
          }

        // Loads by the mapped Id, then adds the result to the cache under the entity name and key,
        // so the next call with this key returns from TryGet.
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "{0} = Load( {1}Ids[{2}] );", sourceCodeContext.CurrentEntityName.ToCamelCase(), sourceCodeContext.CurrentEntityName, _findByParameterName );
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "EnumerationCacheManager.Instance.Add( \"{0}\", {1}, {2} );", sourceCodeContext.CurrentEntityName, _findByParameterName, sourceCodeContext.CurrentEntityName.ToCamelCase() );
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "return {0};", sourceCodeContext.CurrentEntityName.ToCamelCase() );
        writeSourceCodeContext.DecreaseTab();
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "}" );
        writeSourceCodeContext.DecreaseTab();
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "}" );

        // C# requires this more specific catch to precede the catch-all below. A database failure
        // falls back to the in-code values from CreateFrom.
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "catch( SqlException )  {" );
        writeSourceCodeContext.IncreaseTab();

        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "return CreateFrom{0}( {1} );", by, _findByParameterName );
        writeSourceCodeContext.DecreaseTab();
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }
      else {
        // For repositories without an associated table, always use the built-in object creator
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "try {" );
        writeSourceCodeContext.IncreaseTab();
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "AcquireLock( ref _isLockAcquired );" );
        // CreateFrom throws for an unknown key, and the catch-all below wraps that exception as
        // well.
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "return CreateFrom{0}( {1} );", by, _findByParameterName );
        writeSourceCodeContext.DecreaseTab();
        cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

      // Shared by both variants. An entity Color and key XYZ give "Error retrieving Color. ( XYZ
      // )", with the original exception kept as the inner exception.
      cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "catch( Exception exception )  {" );
      writeSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "var errorMessage = string.Format( \"Error retrieving {0}. ( {{0}} )\", {1} );", sourceCodeContext.CurrentEntityName, _findByParameterName );
      cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "throw new ApplicationException( errorMessage, exception );" );
      writeSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "}" );

      // ReleaseLock receives the flag as an out argument in the generated code, so it must assign
      // the flag whichever path left the try.
      cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "finally {" );
      writeSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "ReleaseLock(out _isLockAcquired);" );
      writeSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "}" );

      // FindBy method ends
      cSharpOutput.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();
      }

    /// <summary>
    /// Emits the override whose return value is the key property, for example the Code property
    /// when values are keyed by Code.
    /// </summary>
    private static void WriteGetEnumerationTextValueMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, IEnumerable < ValueAssignmentDeclarationNode > valueAssignmentDeclarationNodes )
      {
      var by = valueAssignmentDeclarationNodes.First().ValueAssignmentDeclarationBodyNode.ValueAssignmentDeclarationLineNodes.First().PropertyName;
      var writeSourceCodeContext = sourceCodeContext.CreateCopy();

      cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "protected override string GetEnumerationTextValue() {" );
      writeSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "return {0};", by );
      writeSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( writeSourceCodeContext.CurrentIndentationAmount ) + "}" );
      }

    /// <summary>
    /// Writes one Instantiate method per process map. It passes the override list for the map's
    /// base process name, or null when no value named a class for it. Single cannot fail here,
    /// because dictionary keys are unique and ContainsKey has just confirmed the entry.
    /// </summary>
    private static void WriteInstantiateProcessMethods( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, IEnumerable < ProcessMapNode > processMapNodes ) {
      cSharpOutput.WriteLine();
      foreach ( var processMapNode in processMapNodes ) {
        if ( _namedProcessMapOverrides.ContainsKey( processMapNode.BaseProcessName ) ) {
          var processOverrideEntry = _namedProcessMapOverrides.Single( namedProcessOverride => namedProcessOverride.Key == processMapNode.BaseProcessName );
          WriteInstantiateProcessMethod( cSharpOutput, sourceCodeContext, processOverrideEntry.Value, processMapNode );
          }
        else {
          WriteInstantiateProcessMethod( cSharpOutput, sourceCodeContext, null, processMapNode );
          }

        cSharpOutput.WriteLine();
        }
      }

    /// <summary>
    /// Same as WriteInstantiateProcessMethods but for base process maps; GenerateSource writes
    /// these before the others.
    /// </summary>
    private static void WriteInstantiateBaseProcessMethods( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, IEnumerable < ProcessMapNode > baseProcessMapNodes ) {
      cSharpOutput.WriteLine();
      foreach ( var processMapNode in baseProcessMapNodes ) {
        if ( _namedProcessMapOverrides.ContainsKey( processMapNode.BaseProcessName ) ) {
          var processOverrideEntry = _namedProcessMapOverrides.Single( namedProcessOverride => namedProcessOverride.Key == processMapNode.BaseProcessName );
          WriteInstantiateProcessMethod( cSharpOutput, sourceCodeContext, processOverrideEntry.Value, processMapNode );
          }
        else {
          WriteInstantiateProcessMethod( cSharpOutput, sourceCodeContext, null, processMapNode );
          }

        cSharpOutput.WriteLine();
        }
      }

    /// <summary>
    /// Emits a factory that returns a value-specific process class for a key value, or the map's
    /// own class otherwise. The return type is the map's process-specific qualified name, so each
    /// override class must be assignable to it in the generated code.
    /// </summary>
    private static void WriteInstantiateProcessMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, IEnumerable < MapOverride > processOverrides, ProcessMapNode baseProcessMapNode ) {
      cSharpOutput.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "protected {0} Instantiate{1}( string {2} ) {{", baseProcessMapNode.ProcessQualifiedNameNode.ProcessSpecificQualifiedName, baseProcessMapNode.BaseProcessName.GetProcessSpecificName(), _findByParameterName );

      var methodContext = sourceCodeContext.CreateCopy();
      methodContext.IncreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "switch ( {0} ) {{", _findByParameterName );

      methodContext.IncreaseTab();
      // null means no value named a class for this base process, which leaves only the default
      // case.
      if ( processOverrides != null ) {
        foreach ( var namedProcessOverride in processOverrides ) {
          cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "case \"{0}\":", namedProcessOverride.Name );
          methodContext.IncreaseTab();
          cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "return new {0}();", namedProcessOverride.MapPath );
          methodContext.DecreaseTab();
          }
        }

      // default: must always be written
      cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "default:" );
      // The default returns the map's own class, so the generated method returns on every path and
      // compiles even when there are no overrides.
      methodContext.IncreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "return new {0}();", baseProcessMapNode.ProcessQualifiedNameNode.ProcessSpecificQualifiedName );

      methodContext.DecreaseTab();
      // Steps back from the default body and the case labels to the method body, where the switch
      // closes; the method's closing brace uses the caller's context.
      methodContext.DecreaseTab();

      // Close switch
      cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );
      methodContext.DecreaseTab();
      // Close method
      cSharpOutput.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
      }

    /// <summary>
    /// Emits one Instantiate method per enumeration entity map. Each method returns the member
    /// named {CreateInstanceMethodName}Override when it is not null. Otherwise it switches on the
    /// key value over the registered overrides and falls back to the map's model-specific class.
    /// One context copy serves the whole loop, because each iteration's four IncreaseTab calls are
    /// matched by four DecreaseTab calls.
    /// </summary>
    private static void WriteInstantiateEnumerationEntityMethods( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, IEnumerable < EnumerationEntityMapNode > enumerationEntityMapNodes ) {
      var methodContext = sourceCodeContext.CreateCopy();

      foreach ( var enumerationEntityMapNode in enumerationEntityMapNodes ) {
        // Write Instantiate method header
        cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// <summary>" );
        cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "///" );
        cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// Instantiate a(n) {0}", enumerationEntityMapNode.QualifiedNameNode.Name );
        cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "///" );
        cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "/// </summary>" );
        cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "protected {0} Instantiate{1}( string {2} ) {{", enumerationEntityMapNode.QualifiedNameNode.ModelSpecificQualifiedName, enumerationEntityMapNode.CreateInstanceMethodName, _findByParameterName );
        methodContext.IncreaseTab();

        // Use the custom class if set
        cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "// Return override if already populated" );
        cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "if ( {0}Override != null ) {{", enumerationEntityMapNode.CreateInstanceMethodName );
        methodContext.IncreaseTab();
        cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "return {0}Override;", enumerationEntityMapNode.CreateInstanceMethodName );
        methodContext.DecreaseTab();
        cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );

        cSharpOutput.WriteLine();
        cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "// Determine type to return" );
        cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "switch ( {0} ) {{", _findByParameterName );
        methodContext.IncreaseTab();

        // Only maps that some value named get case labels; other maps get a switch with just the
        // default.
        if ( _namedEntityMapOverrides.ContainsKey( enumerationEntityMapNode.CreateInstanceMethodName ) ) {
          var entityOverrideEntry = _namedEntityMapOverrides.Single( namedEntityMapOverride => namedEntityMapOverride.Key == enumerationEntityMapNode.CreateInstanceMethodName );

          foreach ( var mapOverride in entityOverrideEntry.Value ) {
            cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "case \"{0}\":", mapOverride.Name );
            methodContext.IncreaseTab();
            cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "return new {0}();", mapOverride.MapPath );
            methodContext.DecreaseTab();
            }
          }

        cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "default:" );
        methodContext.IncreaseTab();
        cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "return new {0}();", enumerationEntityMapNode.QualifiedNameNode.ModelSpecificQualifiedName );

        // Close nested code blocks
        methodContext.DecreaseTab();
        methodContext.DecreaseTab();
        cSharpOutput.WriteLine( string.Empty.PadLeft( methodContext.CurrentIndentationAmount ) + "}" );

        // Close Instantiate method
        methodContext.DecreaseTab();
        // Closed at the caller's indentation, the same level as the header written before the
        // copy's tabs were raised.
        cSharpOutput.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
        }
      }

    private static void WriteCloseRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
      {
      cSharpOutput.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
      }
    }
  }
