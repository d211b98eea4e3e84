/*
 * Produces the text of the BaseEntity.cs source file for a generated project and writes it to
 * disk. OutputClass works out the target path, asks GenerateSource for the text and passes both to
 * FileWriter. GenerateSource writes the file one line at a time into a StringWriter and puts
 * spaces from the context copy's CurrentIndentationAmount in front of each line. It raises that
 * amount with IncreaseTab when it opens a block and lowers it with DecreaseTab when it closes one.
 * The emitted abstract class holds the change-detection, event-registration, scheduling, reversal,
 * history and clone logic, and declares the entity-specific parts abstract for derived classes.
 * Each IncreaseTab needs a matching DecreaseTab at the right point, or every later line is
 * indented wrongly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Common;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
    /// <summary>
    /// Holds only static methods and no fields, so each OutputClass call builds its text from the
    /// context it is given and nothing is carried over from an earlier call.
    /// </summary>
    public class BaseEntityWriter
    {
        /// <summary>
        /// Builds the whole file in memory before anything is written. If GenerateSource throws,
        /// for example because a context member it reads is null, FileWriter.Write is never reached
        /// for this call.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext )
        {
            // In a regular string literal each doubled backslash becomes one backslash. With
            // OutputPath "Out" and ProjectName "Sample" the path is
            // "Out\Library\Sample\Model\BaseEntity.cs". The file name is fixed, so each call for
            // the same project and output path targets the same file.
            var filePath = string.Format( "{0}\\Library\\{1}\\Model\\BaseEntity.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );
            var source = GenerateSource( sourceCodeContext );
            FileWriter.Write( filePath, source );
        }

        /// <summary>
        /// Returns the full text of the generated file. The sections come in a fixed order: using
        /// directives, the namespace, the user alias, the class header, then the members grouped by
        /// #region, and finally the closing braces of the class and the namespace. Any indentation
        /// left over from a section carries into the next one, because every line reads the same
        /// CurrentIndentationAmount.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            // Collects every emitted line. Its contents are returned once with ToString at the
            // end, so the generated file appears only as a whole.
            var stringWriter = new StringWriter();
            // Every IncreaseTab and DecreaseTab below is called on the object that CreateCopy
            // returns, not on sourceCodeContext, and every emitted line is indented from that
            // object's CurrentIndentationAmount.
            var context = sourceCodeContext.CreateCopy();

            // Generate Using Statements
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System;" );
            // "".PadLeft(n) gives a string of n spaces. With an indentation amount of 4 this line
            // is "    using System.Collections.Generic;". The same prefix pattern is repeated on
            // almost every WriteLine in the method.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            // System.Linq lets the emitted methods use Any, Where, Single, OrderByDescending and
            // query syntax. System.Xml.Serialization supplies the XmlIgnore attribute used on the
            // EventRegistrations properties.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Linq;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Xml.Serialization;" );

            stringWriter.WriteLine();
            // The VelroLor.Core.Common.Model and VelroLor.Core.Model namespaces written here are
            // the reason the generatedNamespaces list below starts with "VelroLor.Core.Common" and
            // "VelroLor.Core": without that seeding, a qualified name in either namespace would
            // add the same using a second time.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.CustomException;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Model;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Process;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Repository;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );

            stringWriter.WriteLine();
            // These preprocessor lines are copied into the generated file as text. They take
            // effect only when the generated project is compiled. The JsonIgnore attribute emitted
            // further down resolves only through one of the two branches, so the compiling project
            // must define NET472 or NET5_0. The tab change between the lines indents only the
            // inner using.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#if NET472" );
            context.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using Newtonsoft.Json;" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#elif NET5_0" );
            context.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Text.Json.Serialization;" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#endif" );

            stringWriter.WriteLine();
            // Serves as a set of namespaces already handled. Contains is an ordinal,
            // case-sensitive lookup, so "Alpha" and "alpha" count as different namespaces. Given
            // qualified names in "Alpha", "Alpha" and "VelroLor.Core", the loop writes only "using
            // Alpha.Model;": the second "Alpha" is already in the list and "VelroLor.Core" was
            // placed there at the start.
            var generatedNamespaces = new List<string> { "VelroLor.Core.Common", "VelroLor.Core" };
            foreach (var qualifiedName in context.Project.RenravelProvidedQualifiedNames)
            {
                if (!generatedNamespaces.Contains(qualifiedName.Namespace))
                {
                    // This call uses the format overload of WriteLine, so {0} is replaced with the
                    // namespace. Adding the namespace to the list right after writing the line is
                    // what stops a repeated namespace from producing a second identical using.
                    stringWriter.WriteLine( "using {0}.Model;", qualifiedName.Namespace );
                    generatedNamespaces.Add(qualifiedName.Namespace);
                }
            }

            stringWriter.WriteLine();
            // These four namespaces come from the project's own name. With ProjectName "Sample"
            // they become Sample.CustomException, Sample.Factory, Sample.Process and
            // Sample.Utility. Because the format overload is used, {0} is substituted.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using {0}.CustomException;", context.Project.ProjectName );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using {0}.Factory;", context.Project.ProjectName );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using {0}.Process;", context.Project.ProjectName );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using {0}.Utility;", context.Project.ProjectName );

            // Generate Namespace for the Entity
            stringWriter.WriteLine();
            // With format arguments, string.Format turns "{{" into a single "{". ProjectName
            // "Sample" therefore gives "namespace Sample.Model {". The matching "}" is the last
            // line the method writes.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "namespace {0}.Model {{", context.Project.ProjectName );

            // Increase indentation for all members of the namespace
            context.IncreaseTab();

            // The comparison is exact and case-sensitive. Only the value "DataTransfer" selects
            // DataTransferSpecificQualifiedName; any other value, including null, selects
            // ModelSpecificQualifiedName. With ProjectName "Sample" the alias is named SampleUser,
            // and it is the executing-user and reversing-user parameter type in the emitted
            // signatures further down.
            if ( context.IdentityToken.ModelType == "DataTransfer" )
            {
                stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using {0}User = {1};", context.Project.ProjectName, context.IdentityToken.QualifiedName.DataTransferSpecificQualifiedName );                
            }
            else
            {
                stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using {0}User = {1};", context.Project.ProjectName, context.IdentityToken.QualifiedName.ModelSpecificQualifiedName );                
            }

            stringWriter.WriteLine();
            // Written without format arguments, so the "{" at the end stays as it is. The class is
            // abstract because many of the members below are only declared and must be implemented
            // by each entity class that derives from it.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public abstract class BaseEntity : PersistableEntity {" );

            // Increase indentation for all members of the class
            context.IncreaseTab();

            // Create Properties
            stringWriter.WriteLine();
            // A non-zero EventRegistrationId is what lets the EventRegistration getter below
            // lazy-load that registration. SynchronizeProperties copies this value and the flags
            // below it from an entity to its clone.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public int EventRegistrationId { get; set; }" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal bool InHistoryMode { get; set; }" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal bool HasBeenLoaded { get; set; }" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal bool HasBeenDeleted { get; set; }" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal DateTime? LoadedTime { get; set; }" );
            // Starts as an empty list, so a new instance never has a null list here.
            // DetectListPropertyChanges removes each id once it finds the matching list item.
            // SynchronizeProperties gives the clone the same list object, so a removal made
            // through either entity is seen by both.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal List<string> AddedLinkedObjectIds = new List<string>();" );

            // Create Methods
            stringWriter.WriteLine();
            // Each entity class that derives from BaseEntity supplies these members.
            // CreatePendingClone relies on PopulateInstance(int) to build a new instance of the
            // same entity from its primary key value.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal abstract BaseEntity PopulateInstance( int entityId );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal abstract BaseEntity PopulateInstance( string entityObjectId );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public abstract string GetTypeName();" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public abstract List<PropertyChangeDetail> GetPropertyChanges( string propertyName );" );

            // Change Detection Support
            stringWriter.WriteLine();
            // #region and #endregion only let editors fold the emitted text. They do not change
            // what the generated class compiles to.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#region Change Detection Support" );

            // HasReferenceChanges()
            stringWriter.WriteLine();
            // The emitted check reports a reference change when at least one registration is
            // flagged AddedToCreateIntersectionEntry or still has EventRegistrationId 0.
            // Registrations with ids 12 and 0 give true; registrations with ids 12 and 15 and no
            // flags give false. ExecuteUnScheduledEvent and CreatePendingClone set that flag on
            // the registrations they add.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected override bool HasReferenceChanges() {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return EventRegistrations.Any( eventRegistration => eventRegistration.AddedToCreateIntersectionEntry || eventRegistration.EventRegistrationId == 0 );" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Reset all of the work flags (used for Change Auditing)
            stringWriter.WriteLine();
            // Undoes what MarkAsNewListItem records for an item: it clears the new-item flag and
            // replaces NewParentObjectIds with a new empty list, instead of clearing the existing
            // list in place.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal void ResetIsNewListItem() {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "IsNewListItem = false;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "NewParentObjectIds = new List<string>();" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // DetectPropertyChanges()
            stringWriter.WriteLine();
            // In C#, && binds tighter than ||, so the emitted condition is entity == null ||
            // (!entity.IsAClone && entity.HasBeenCloned). A null entity returns null. A clone is
            // always returned. An original that has been cloned returns null, and an original that
            // has never been cloned is returned unchanged.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected T DetectPropertyChanges<T>( T entity ) where T : BaseEntity {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( entity == null || !entity.IsAClone && entity.HasBeenCloned ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();
            
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return null;" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return entity;" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Alternate DetectPropertyChanges() method
            stringWriter.WriteLine();
            // When the entity exists, has a non-zero primary key and EntityHasChanges reports no
            // changes, the key is written back through the ref parameter. An unchanged entity with
            // key 42 sets entityId to 42. The result is then filtered by the one-argument overload
            // above.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected T DetectPropertyChanges<T>( T entity, ref int entityId ) where T : BaseEntity {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( !EntityHasChanges( entity ) && entity != null && entity.GetPrimaryKeyIdValue() != 0 ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();
            
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "entityId = entity.GetPrimaryKeyIdValue();" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return DetectPropertyChanges( entity );" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Alternate alternate DetectPropertyChanges() method
            stringWriter.WriteLine();
            // Throws only when both entityId is 0 and entity is null. Either a stored key or an
            // instance is enough to pass. The exception message names the property, so
            // propertyName "Owner" gives "Required property, Owner, is missing. ..."
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected T DetectRequiredPropertyChanges<T>( T entity, ref int entityId, string propertyName ) where T : BaseEntity {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( entityId == 0 && entity == null ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();
            
            // This line goes through the single-argument WriteLine, which does no formatting, so
            // "{0}" reaches the generated code as written. If a format argument were added to this
            // call, the placeholder would be consumed here.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var message = string.Format( \"Required property, {0}, is missing.  All required properties must be populated before saving.\", propertyName );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "throw new ApplicationException( message );" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return DetectPropertyChanges( entity, ref entityId );" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // DetectListPropertyChanges()
            stringWriter.WriteLine();
            // Marks list items whose ObjectId is waiting in AddedLinkedObjectIds as new items of
            // this parent, then returns only the items that need saving.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected List<T> DetectListPropertyChanges<T>( List<T> entities ) where T : BaseEntity {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            // The ToList copy in the emitted loop is needed because the loop body removes ids from
            // AddedLinkedObjectIds. Enumerating a List<T> while it is being changed throws
            // InvalidOperationException. With ids ["a","b"] and one entity whose ObjectId is "b",
            // only "b" is marked and removed; "a" stays for a later call.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "foreach ( var objectId in AddedLinkedObjectIds.Where( addedLinkedObjectId => entities.Exists( entity => entity.ObjectId == addedLinkedObjectId ) ).ToList() ) {" );

            // Increase indentation for all members of the foreach block
            context.IncreaseTab();
            
            // Single throws if two entities in the list share the ObjectId. It cannot find none,
            // because the Exists filter in the loop header admits only ids that have a matching
            // entity. MarkAsNewListItem receives this parent's ObjectId.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "entities.Single( item => item.ObjectId == objectId ).MarkAsNewListItem( ObjectId );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "AddedLinkedObjectIds.Remove( objectId );" );

            // Decrease indentation for all members of the foreach block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            // When clones exist, a changed original that has been cloned is left out and its clone
            // is kept instead, so one logical item is not returned twice. With no clones, every
            // item whose HasChanges is true is returned.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( HistoryCloneManager.ClonesExists ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// During change auditing return only list members that have changed and are either clones or objects that have never been cloned" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return entities.Where( listItem => ( listItem.IsAClone || !listItem.HasBeenCloned ) && listItem.HasChanges() ).ToList();" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// During change auditing return only list members that have changed" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return entities.Where( listItem => listItem.HasChanges() ).ToList();" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#endregion" );

            // Lazy Loading Support
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#region Lazy Loading Support" );
            stringWriter.WriteLine();

            // Cache for the lazy EventRegistration property below. The getter fills it, and the
            // setter overwrites it without changing EventRegistrationId.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private EventRegistration _eventRegistration;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected List<EventRegistration> _eventRegistrations = new List<EventRegistration>();" );
            
            // EventRegistrations
            stringWriter.WriteLine();
            // XmlIgnore and JsonIgnore keep the registration list out of XML and JSON
            // serialization. JsonIgnore resolves through whichever namespace the #if block at the
            // top brought in. The list property is abstract, so each derived entity provides its
            // storage.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public abstract List<EventRegistration> EventRegistrations { get; set; }" );
            
            // EventRegistration
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public EventRegistration EventRegistration {" );

            // Increase indentation for all members of the property
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "get {" );

            // Increase indentation for all members of the get block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// During change auditing return only newly added EventRegistrations" );
            // While RepositoryStatus.ChangeAuditInProgress is true, a stored registration
            // (non-zero id) is hidden and null is returned, so only a registration that is still
            // unsaved, with id 0, can be reported.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( RepositoryStatus.ChangeAuditInProgress && EventRegistrationId != 0 ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return null;" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            // Loads at most once per instance: only when the id is non-zero, nothing is cached yet
            // and RepositoryStatus.QueriesAllowed is true. With id 0, or with queries blocked, the
            // getter returns whatever is cached, which may be null.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( EventRegistrationId != 0 && _eventRegistration == null && RepositoryStatus.QueriesAllowed ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "_eventRegistration = EventRegistration.Load( EventRegistrationId );" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return _eventRegistration;" );

            // Decrease indentation for all members of the get block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "set { _eventRegistration = value; }" );

            // Decrease indentation for all members of the property
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // RefreshEventRegistration()
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Reloads The event registration" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public void RefreshEventRegistration() {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            // Reads the current registration through the getter, which may lazy-load it, then
            // loads that id again and stores the result through the setter. The getter must return
            // a non-null registration here, because its EventRegistrationId is read.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EventRegistration = EventRegistration.Load( EventRegistration.EventRegistrationId );" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#endregion" );

            // List Add Support
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#region List Add Support" );

            // AddEventRegistration() method
            stringWriter.WriteLine();
            // Shortest form: passes a null input collection to the four-argument overload, so the
            // new registration is built with BuildInputsXml(null).
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public void AddEventRegistration( DateTime effectiveDate, string processName, EventRegistration scheduledByEventRegistration ) {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "AddEventRegistration( effectiveDate, processName, scheduledByEventRegistration, null );" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Alternate AddEventRegistration() method
            stringWriter.WriteLine();
            // Interpolated string: {context.Project.ProjectName} is filled in now and "{{" becomes
            // "{". With ProjectName "Sample" the executing-user parameter has type SampleUser, the
            // alias emitted at the top of the namespace.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"public void AddEventRegistration( DateTime effectiveDate, string processName, EventRegistration scheduledByEventRegistration, {context.Project.ProjectName}User executingUser, EventRegistration scheduledEventRegistration, NameValuePairInputCollection inputCollection ) {{" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            // A null executing user is replaced by the system identity user, so the steps below
            // always have a user to record.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if( executingUser == null ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"executingUser = {context.Project.ProjectName}User.LoadSystemIdentityUser();" );
            
            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            // A null scheduledEventRegistration means a new registration is added. A non-null one
            // means an existing registration is updated in place, and only when inputs are
            // supplied.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if( scheduledEventRegistration == null ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Schedule Event" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if( scheduledByEventRegistration == null ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            // Without a scheduling registration, one is created for this execution from the date,
            // the user and the inputs, so the new registration always has a scheduler to link to.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "scheduledByEventRegistration = EventProcess.CreateEventEntryForExecution( effectiveDate, executingUser, inputCollection );" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            // The order here matters. The new registration is added first, with the scheduler
            // linked, then Store persists the entity with that scheduler. The scheduler is marked
            // complete only after the store has run.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "AddEventRegistration( effectiveDate, processName, scheduledByEventRegistration, inputCollection );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "Store( scheduledByEventRegistration );" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "scheduledByEventRegistration.MarkAsComplete();" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "else {" );

            // Increase indentation for all members of the else block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Update Inputs" );
            // With a null input collection this branch does nothing, so a scheduled registration
            // passed without inputs keeps its date, inputs and modification stamps.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if( inputCollection != null ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();


            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "scheduledEventRegistration.EffectiveDate = effectiveDate;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "scheduledEventRegistration.InputsXml = EventProcess.BuildInputsXml( inputCollection );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "scheduledEventRegistration.ModifiedTime = DateTime.Now;" );
            // IdentityToken.UniqueIdentifier is a member name inserted as text. If it is "UserId",
            // the emitted line reads executingUser.UserId.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"scheduledEventRegistration.ModifiedByUserId = executingUser.{context.IdentityToken.UniqueIdentifier};" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EventRegistration.Update( scheduledEventRegistration );" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            
            // Decrease indentation for all members of the else block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            
            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Alternate Alternate AddEventRegistration() method
            stringWriter.WriteLine();
            // Builds a new registration from the date, the process id looked up by processName and
            // the serialized inputs. It links the optional scheduler and then hands the
            // registration to the single-argument overload, which adds it to the list.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public void AddEventRegistration( DateTime effectiveDate, string processName, EventRegistration scheduledByEventRegistration, NameValuePairInputCollection inputCollection ) {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var newEventRegistration = new EventRegistration {" );

            // Increase indentation for all members of the new block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EffectiveDate = effectiveDate," );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EventProcessId = EventProcess.GetBusinessProcessId( processName )," );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "InputsXml = EventProcess.BuildInputsXml( inputCollection )" );

            // Decrease indentation for all members of the new block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "};" );
            stringWriter.WriteLine();
            // With a scheduler, the user who executed the scheduler is recorded as the one who
            // added the new registration, and both the scheduler object and its id are linked.
            // With no scheduler these fields are left unset.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( scheduledByEventRegistration != null ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEventRegistration.AddedByUser = scheduledByEventRegistration.ExecutedByUser;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEventRegistration.AddedByUserId = scheduledByEventRegistration.ExecutedByUserId;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEventRegistration.ScheduledByEventRegistration = scheduledByEventRegistration;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEventRegistration.ScheduledByEventRegistrationId = scheduledByEventRegistration.EventRegistrationId;" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "AddEventRegistration( newEventRegistration );" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Alternate Alternate Alternate AddEventRegistration() method
            stringWriter.WriteLine();
            // Final step shared by the other overloads. It stamps the registration, ties it to
            // this entity and appends it to EventRegistrations. Nothing is persisted here;
            // persistence happens in whatever Store call follows.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public void AddEventRegistration( EventRegistration eventRegistration ) {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            // EventInformation is filled in before it is serialized below, so the XML holds this
            // entity's primary key, its runtime type name and its ObjectId. GetType().FullName
            // gives the derived entity's name, not BaseEntity.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistration.AddedTime = DateTime.Now;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistration.EventInformation.EntityId = GetPrimaryKeyIdValue();" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistration.EventInformation.EntityName = GetType().FullName;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistration.EventInformation.EntityObjectId = ObjectId;" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( eventRegistration.EventInformation != null ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistration.EventInformationXml = eventRegistration.EventInformation.SerializeToXml();" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            // Appending to EventRegistrations is what makes HasReferenceChanges see a registration
            // with id 0 or with AddedToCreateIntersectionEntry set.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EventRegistrations.Add( eventRegistration );" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#endregion" );

            // Event Execution Support
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#region Event Execution Support" );

            // ExecuteEvent() method
            stringWriter.WriteLine();
            // Runs a process for this entity. With no scheduled registration the unscheduled path
            // runs immediately. With one, its inputs are updated if supplied, later events are
            // reversed, and the registration is executed. The VelroLorProcess produced by either
            // path is returned.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"public VelroLorProcess ExecuteEvent( string processName, {context.Project.ProjectName}User executingUser, EventRegistration scheduledEventRegistration, NameValuePairInputCollection inputCollection, DateTime? effectiveDate ) {{" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( executingUser == null ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"executingUser = {context.Project.ProjectName}User.LoadSystemIdentityUser();" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "VelroLorProcess baseProcess = null;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( scheduledEventRegistration == null ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Execute unscheduled event" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "baseProcess = ExecuteUnScheduledEvent( processName, executingUser, inputCollection, effectiveDate );" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "else {" );

            // Increase indentation for all members of the else block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// update inputs" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( inputCollection != null ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            // The effective date changes only when one is supplied. Because effectiveDate is known
            // to be non-null here, GetValueOrDefault returns the same value as .Value.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( effectiveDate != null ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();
            
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "scheduledEventRegistration.EffectiveDate = effectiveDate.GetValueOrDefault();" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "scheduledEventRegistration.InputsXml = EventProcess.BuildInputsXml( inputCollection );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "scheduledEventRegistration.ModifiedTime = DateTime.Now;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"scheduledEventRegistration.ModifiedByUserId = executingUser.{context.IdentityToken.UniqueIdentifier};" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EventRegistration.Update( scheduledEventRegistration );" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            // The reversal runs before the scheduled event executes, so registrations that sort
            // after this one are undone first and this event runs against the state that existed
            // before them.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Guard against the \"out-of-order\" execution of an event" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ProcessBackDatingReversal( scheduledEventRegistration, executingUser );" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Execute scheduled event" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "baseProcess = EventProcess.ExecuteScheduled( scheduledEventRegistration, executingUser );" );
            
            // Decrease indentation for all members of the else block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return baseProcess;" );
            
            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // ExecuteUnScheduledEvent() method
            stringWriter.WriteLine();
            // The two-argument and three-argument forms only fill in null for the missing inputs
            // and effective date and forward to the four-argument form, which does all the work.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"public VelroLorProcess ExecuteUnScheduledEvent( string processName, {context.Project.ProjectName}User executingUser ) {{" );
            
            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return ExecuteUnScheduledEvent( processName, executingUser, null );" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Alternate Execute Un-Scheduled Event() method
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"public VelroLorProcess ExecuteUnScheduledEvent( string processName, {context.Project.ProjectName}User executingUser, NameValuePairInputCollection inputCollection ) {{" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return ExecuteUnScheduledEvent( processName, executingUser, inputCollection, null );" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Alternate Execute Un-Scheduled Event() method
            stringWriter.WriteLine();
            // Turns an immediate request into a scheduled registration and executes it. A
            // scheduling entry is created, a scheduled registration linked to it is added and
            // stored, the stored state is marked, and then the registration is executed.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"public VelroLorProcess ExecuteUnScheduledEvent( string processName, {context.Project.ProjectName}User executingUser, NameValuePairInputCollection inputCollection, DateTime? effectiveDate ) {{" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "try {" );

            // Increase indentation for all members of the try block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Default effectiveDate if not provided" );
            // A null effective date becomes SystemDate.DateWithoutTime, so the scheduling entry
            // and the registration built below always get a date.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( effectiveDate == null ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();
            
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "effectiveDate = SystemDate.DateWithoutTime;" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Insert a record to represent the EventRegistration responsible for scheduling the new Event" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var schedulingEventRegistration = EventProcess.CreateEventEntryForExecution( effectiveDate, executingUser, inputCollection );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Create an EventRegistration instance to represent the Scheduled event" );
            // Unlike the four-argument AddEventRegistration, this registration starts with its
            // executed date and start time already set. It is also flagged
            // AddedToCreateIntersectionEntry, so HasReferenceChanges reports a change while it is
            // unsaved.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var scheduledEventRegistration = new EventRegistration {" );

            // Increase indentation for all members of the new block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EffectiveDate = effectiveDate.GetValueOrDefault()," );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ExecutedDate = SystemDate.DateWithoutTime," );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ExecutionStartTime = DateTime.Now," );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EventProcessId = EventProcess.GetBusinessProcessId( processName )," );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "InputsXml = EventProcess.BuildInputsXml( inputCollection )," );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"AddedByUserId = executingUser.{context.IdentityToken.UniqueIdentifier}," );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"ExecutedByUserId = executingUser.{context.IdentityToken.UniqueIdentifier}," );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ScheduledByEventRegistration = schedulingEventRegistration," );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "AddedByUser = executingUser," );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "AddedToCreateIntersectionEntry = true" );

            // Decrease indentation for all members of the new block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "};" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Add the Scheduled Event to this entity's list of EventRegistrations" );
            // The order here matters. The registration is added, Store persists the entity with
            // the scheduling entry, the flag is cleared, and the scheduler is marked complete
            // before execution. If the flag were left set, HasReferenceChanges would keep
            // reporting this registration as changed.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "AddEventRegistration( scheduledEventRegistration );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Store this entity and the newly added Scheduled Event" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "Store( schedulingEventRegistration );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Reset the ScheduledEventRegistration instance to reflect successfully storing all changes" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "scheduledEventRegistration.AddedToCreateIntersectionEntry = false;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "schedulingEventRegistration.MarkAsComplete();" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Execute the now Scheduled event" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return EventProcess.ExecuteScheduled( scheduledEventRegistration, executingUser );" );

            // Decrease indentation for all members of the try block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            // C# requires specific catch clauses before catch (Exception), so ConcurrencyException
            // and ValidationResultException are listed first. Each is rethrown with a bare throw,
            // which keeps the original exception and its stack trace.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "catch ( ConcurrencyException ) {" );

            // Increase indentation for all members of the catch block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "throw;" );

            // Decrease indentation for all members of the catch block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "catch ( ValidationResultException ) {" );

            // Increase indentation for all members of the catch block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "throw;" );

            // Decrease indentation for all members of the catch block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );

            // Increase indentation for all members of the catch block
            context.IncreaseTab();

            // Every other exception is wrapped with the process name and kept as the inner
            // exception. processName "Renew" gives "Error executing unscheduled event. (Renew)".
            // The single-argument WriteLine keeps "{0}" in the emitted code.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var errorMessage = string.Format( \"Error executing unscheduled event. ({0})\", processName );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "throw new ApplicationException( errorMessage, exception );" );

            // Decrease indentation for all members of the catch block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // ExecuteScheduledEvents() method
            stringWriter.WriteLine();
            // Runs every pending registration that is due, one at a time, until none is left. A
            // null executing user falls back to the system identity user.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"public void ExecuteScheduledEvents( {context.Project.ProjectName}User executingUser ) {{" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( executingUser == null ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"executingUser = {context.Project.ProjectName}User.LoadSystemIdentityUser();" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var isDone = false;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "do {" );

            // Increase indentation for all members of the do block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "//Force re-querying" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EventRegistrations = null;" );
            // Each pass sets EventRegistrations to null before querying, then takes only the first
            // match. So each pass executes at most one registration and chooses it from the list
            // as it stands after the previous execution.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var pendingEventRegistrations = from eventRegistration in EventRegistrations" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "where eventRegistration.EffectiveDate.Date <= SystemDate.DateWithoutTime" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& eventRegistration.ExecutionEndTime == null" );
            // The emitted query keeps registrations due on or before today that have no
            // ExecutionEndTime, ordered by effective date and then priority. Given Z on day 1 with
            // priority 5, Y on day 3 with priority 1 and X on day 3 with priority 2, the passes
            // run Z, then Y, then X.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "orderby eventRegistration.EffectiveDate, eventRegistration.EventProcess.ExecutionPriority" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "select eventRegistration;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var pendingEventRegistration = pendingEventRegistrations.FirstOrDefault();" );
            // FirstOrDefault returns null when nothing is pending. That is the only way isDone
            // becomes true, so the loop ends only after a pass finds no pending registration.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( pendingEventRegistration == null ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "isDone = true;" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "else {" );

            // Increase indentation for all members of the else block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Guard against the \"out-of-order\" execution of an event" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ProcessBackDatingReversal( pendingEventRegistration, executingUser );" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Execute the pending event" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EventProcess.ExecuteScheduled( pendingEventRegistration, executingUser );" );

            // Decrease indentation for all members of the else block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Decrease indentation for all members of the do block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "} while ( !isDone );" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#endregion" );

            // History Support
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#region History Support" );

            // AddHistory() method
            stringWriter.WriteLine();
            // Each derived entity records a history entry for the given operation and
            // registration.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal abstract void AddHistory( string operation, EventRegistration eventRegistration );" );

            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#endregion" );

            // Deletion Support
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#region Deletion Support" );

            stringWriter.WriteLine();
            // HasBeenRestoredFromDelete is copied to clones by SynchronizeProperties. Delete is
            // implemented by each derived entity.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal bool HasBeenRestoredFromDelete { get; set; }" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal abstract void Delete( EventRegistration eventRegistration );" );

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#endregion" );

            // Reversal Support
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#region Reversal Support" );

            // RestoreEventToPending() method
            stringWriter.WriteLine();
            // Static entry point. EntityFactory.CreatePopulatedEntity builds the entity from its
            // type name and object id, and the call is forwarded to the instance method with the
            // same name. The two versions are told apart by their parameter lists.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"public static void RestoreEventToPending( string entityName, string entityObjectId, int eventRegistrationId, {context.Project.ProjectName}User reversingUser ) {{" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var populatedInstance = EntityFactory.CreatePopulatedEntity( entityName, entityObjectId );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "populatedInstance.RestoreEventToPending( eventRegistrationId, reversingUser );" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // ReverseEvent() method
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"public static void ReverseEvent( string entityName, string entityObjectId, int eventRegistrationId, {context.Project.ProjectName}User reversingUser ) {{" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var populatedInstance = EntityFactory.CreatePopulatedEntity( entityName, entityObjectId );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "populatedInstance.ReverseEvent( eventRegistrationId, reversingUser );" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // RestoreVersion() method
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public abstract void RestoreVersion( int versionId, EventRegistration eventRegistration );" );

            // ReverseInsertChanges() method
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal abstract void ReverseInsertChanges( int eventId, EventRegistration eventRegistration );" );

            // ReverseUpdateChanges() method
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal abstract void ReverseUpdateChanges( int eventId, EventRegistration eventRegistration );" );

            // ReverseDeleteChanges() method
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal abstract void ReverseDeleteChanges( int eventId, EventRegistration eventRegistration );" );

            // GetLastEventRegistrationId() method
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal abstract int GetLastEventRegistrationId( int eventRegistrationId, int currentEventRegistrationId );" );

            // GetNextEventRegistrationId() method
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal abstract int GetNextEventRegistrationId( int eventRegistrationId, int currentEventRegistrationId );" );
            stringWriter.WriteLine();
            // Finds the history row for eventRegistrationId, then, among that entity's rows with a
            // registration id below currentEventRegistrationId, takes the highest version. With
            // rows for entity 7 of (v1, reg 10), (v2, reg 15) and (v3, reg 20), arguments 15 and
            // 20 select versions 1 and 2, take 2, and return 15. First throws
            // InvalidOperationException if no row has eventRegistrationId.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected int GetLastEventRegistrationId<T>( int eventRegistrationId, int currentEventRegistrationId, IQueryable<T> queryAll ) where T : EntityHistory {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var entityId = queryAll.First( entityHistory => entityHistory.EventRegistrationId == eventRegistrationId ).Id;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var maxVersion = ( from entityHistory in queryAll" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "where entityHistory.Id == entityId && entityHistory.EventRegistrationId < currentEventRegistrationId" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "select entityHistory.Version ).Max();" );

            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return queryAll.First( entityHistory => entityHistory.Id == entityId && entityHistory.Version == maxVersion ).EventRegistrationId;" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            // Finds the history row for eventRegistrationId and returns the registration of the
            // lowest higher version recorded below currentEventRegistrationId. With the rows (v1,
            // reg 10), (v2, reg 15) and (v3, reg 20), arguments 10 and 20 select version 2 only,
            // so the result is 15.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected int GetNextEventRegistrationId<T>( int eventRegistrationId, int currentEventRegistrationId, IQueryable<T> queryAll ) where T : EntityHistory {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var entityHistory = queryAll.First( entity => entity.EventRegistrationId == eventRegistrationId );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var nextVersion = ( from entity in queryAll" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "where entity.Id == entityHistory.Id && entity.Version > entityHistory.Version && entity.EventRegistrationId < currentEventRegistrationId" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "select entity.Version ).Min();" );

            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return queryAll.First( entity => entity.Id == entityHistory.Id && entity.Version == nextVersion ).EventRegistrationId;" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // IsLastHistoryEvent() method
            stringWriter.WriteLine();
            // True when eventRegistrationId is the registration of the latest history version
            // before currentEventRegistrationId. In the example above, 15 with current 20 gives
            // true, and 10 with current 20 gives false.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal bool IsLastHistoryEvent( int eventRegistrationId, int currentEventRegistrationId ) {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return eventRegistrationId == GetLastEventRegistrationId( eventRegistrationId, currentEventRegistrationId );" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // RestoreEventToPending() method
            stringWriter.WriteLine();
            // Restoring to pending reverses the event and creates a pending copy of it, so
            // createPendingClone is true. ReverseEvent below only reverses, so it passes false.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"public void RestoreEventToPending( int eventRegistrationId, {context.Project.ProjectName}User reversingUser ) {{" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ProcessReversal( eventRegistrationId, true, reversingUser );" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // ReverseEvent() method
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"public void ReverseEvent( int eventRegistrationId, {context.Project.ProjectName}User reversingUser ) {{" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ProcessReversal( eventRegistrationId, false, reversingUser );" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Process BackDating Reversal
            stringWriter.WriteLine();
            // Reverses every reversible registration that sorts after the back-dated one.
            // Registrations chosen by GetResetToPendingList are given a pending copy so they can
            // run again.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"public void ProcessBackDatingReversal( EventRegistration backDatedEventRegistration, {context.Project.ProjectName}User reversingUser ) {{" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Reverse the passed-in event and all events \"after\" the passed-in event" );
            // The order compares effective date first, then priority, then AddedTime, then
            // EventRegistrationId, and each step uses strict greater-than. A null priority counts
            // as 0. For a back-dated registration on day 5 with priority 2: day 5 priority 3 is
            // included, day 5 priority 2 added later is included, and day 4 is not. The back-dated
            // registration never matches itself.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var eventRegistrationsToReverse = EventRegistrations.Where( eventRegistration => ( eventRegistration.EffectiveDate > backDatedEventRegistration.EffectiveDate" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "|| ( eventRegistration.EffectiveDate == backDatedEventRegistration.EffectiveDate" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& eventRegistration.EventProcess.ExecutionPriority.GetValueOrDefault() > backDatedEventRegistration.EventProcess.ExecutionPriority.GetValueOrDefault()" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + ")" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "|| ( eventRegistration.EffectiveDate == backDatedEventRegistration.EffectiveDate" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& eventRegistration.EventProcess.ExecutionPriority.GetValueOrDefault() == backDatedEventRegistration.EventProcess.ExecutionPriority.GetValueOrDefault()" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& eventRegistration.AddedTime > backDatedEventRegistration.AddedTime" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + ")" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "|| ( eventRegistration.EffectiveDate == backDatedEventRegistration.EffectiveDate" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& eventRegistration.EventProcess.ExecutionPriority.GetValueOrDefault() == backDatedEventRegistration.EventProcess.ExecutionPriority.GetValueOrDefault()" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& eventRegistration.AddedTime == backDatedEventRegistration.AddedTime" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& eventRegistration.EventRegistrationId > backDatedEventRegistration.EventRegistrationId" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + ") )" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& EventRegistration.IsReversible( eventRegistration.EventRegistrationId )" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + ")" );
            // Reversal runs from the latest effective date backwards, and within a date from the
            // latest ExecutionEndTime backwards, so the most recent effects are undone first.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + ".OrderByDescending( currentEventRegistration => currentEventRegistration.EffectiveDate )" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + ".ThenByDescending( currentEventRegistration => currentEventRegistration.ExecutionEndTime );" );
            stringWriter.WriteLine();
            // The reversal query above is deferred and is evaluated only when the foreach starts.
            // The reset list, however, is built here first, so the pending-copy decisions rest on
            // the registrations as they were before any reversal.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var eventRegistrationsToReset = GetResetToPendingList( backDatedEventRegistration );" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "foreach ( var eventRegistration in eventRegistrationsToReverse ) {" );

            // Increase indentation for all members of the foreach block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var needsToBeResetToPending = eventRegistrationsToReset.Any( resetToPendingEventRegistration => resetToPendingEventRegistration.EventRegistrationId == eventRegistration.EventRegistrationId );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ReverseEvent( eventRegistration.EventRegistrationId, needsToBeResetToPending, reversingUser );" );
            
            // Decrease indentation for all members of the foreach block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // ProcessReversal() method
            stringWriter.WriteLine();
            // Reverses one registration, together with every reversible registration that started
            // at or after it. Those that must run again are recreated as pending.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"protected void ProcessReversal( int eventRegistrationId, bool createPendingClone, {context.Project.ProjectName}User reversingUser ) {{" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var eventToReverseEventRegistration = EventRegistration.Load( eventRegistrationId );" );
            stringWriter.WriteLine();
            // A registration with no ExecutionEndTime has not finished. It is reversed on its own,
            // and no pending copy is made even when createPendingClone is true.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( eventToReverseEventRegistration.ExecutionEndTime == null ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ReverseEvent( eventToReverseEventRegistration.EventRegistrationId, false, reversingUser );" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "else {" );

            // Increase indentation for all members of the else block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Create list of \"reversable\" events" );
            // In C#, comparing an int with a null int? gives false. So when the target's priority
            // is null, a same-date candidate with a non-null priority is left out, and only
            // null-priority or different-date candidates remain. Target day 5 priority 2: a
            // candidate on day 5 with priority 1 is excluded, and one on day 6 with priority 1 is
            // included.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var eventRegistrationsToReverse = EventRegistrations.Where( eventRegistration => eventRegistration.ExecutionStartTime >= eventToReverseEventRegistration.ExecutionStartTime" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& eventRegistration.EffectiveDate >= eventToReverseEventRegistration.EffectiveDate" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& ( eventRegistration.EventProcess.ExecutionPriority == null ||" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistration.EffectiveDate != eventToReverseEventRegistration.EffectiveDate ||" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistration.EventProcess.ExecutionPriority.GetValueOrDefault() >= eventToReverseEventRegistration.EventProcess.ExecutionPriority" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + ")" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& EventRegistration.IsReversible( eventRegistration.EventRegistrationId )" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + ")" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + ".OrderByDescending( currentEventRegistration => currentEventRegistration.EffectiveDate )" );
            // ToList fixes the set of registrations before any ReverseEvent call runs, so
            // reversals made inside the loop cannot change which registrations are visited.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + ".ThenByDescending( currentEventRegistration => currentEventRegistration.ExecutionEndTime ).ToList();" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Identify EventRegistrations to Reset To Pending" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var eventRegistrationsToReset = GetResetToPendingList( eventToReverseEventRegistration );" );
            // When a pending copy is requested, the target itself is added to the reset list. It
            // then gets a pending copy when the loop reaches it, because the candidate query above
            // includes the target.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( createPendingClone ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistrationsToReset.Add( eventToReverseEventRegistration );" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Reverse each Event and Create Pending clone if nescessary" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "foreach ( var eventRegistration in eventRegistrationsToReverse ) {" );

            // Increase indentation for all members of the foreach block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var needsToBeResetToPending = eventRegistrationsToReset.Any( resetToPendingEventRegistration => resetToPendingEventRegistration.EventRegistrationId == eventRegistration.EventRegistrationId );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ReverseEvent( eventRegistration.EventRegistrationId, needsToBeResetToPending, reversingUser );" );
            
            // Decrease indentation for all members of the foreach block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Decrease indentation for all members of the else block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // GetResetToPendingList() method
            stringWriter.WriteLine();
            // Builds the list of registrations that need a pending copy after
            // comparisonEventRegistration is reversed. The list never contains the comparison
            // registration itself. The two passes cannot add the same registration twice, because
            // the first requires the scheduler's EventProcessId to be null (or no scheduler at
            // all) and the second requires a non-null scheduler with a non-null EventProcessId.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected List<EventRegistration> GetResetToPendingList( EventRegistration comparisonEventRegistration ) {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Initialize the list of EventRegistrations to Reset" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var eventRegistrationsToReset = new List<EventRegistration>();" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Manually added Events that need to be reset to pending" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistrationsToReset.AddRange(" );
            // First pass: registrations whose scheduler has no EventProcessId and that fall on or
            // after the comparison registration in date and priority order. A same-date,
            // lower-priority registration still qualifies when it was added later.
            // A registration with no ScheduledByEventRegistration is treated as manually added.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EventRegistrations.Where( eventRegistration => eventRegistration.EventRegistrationId != comparisonEventRegistration.EventRegistrationId" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& eventRegistration.EffectiveDate >= comparisonEventRegistration.EffectiveDate" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& eventRegistration.ScheduledByEventRegistration?.EventProcessId == null" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& ( eventRegistration.EventProcess.ExecutionPriority == null ||" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistration.EffectiveDate != comparisonEventRegistration.EffectiveDate ||" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistration.EventProcess.ExecutionPriority.GetValueOrDefault() >= comparisonEventRegistration.EventProcess.ExecutionPriority ||" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistration.AddedTime > comparisonEventRegistration.AddedTime" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + ")" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& EventRegistration.IsReversible( eventRegistration.EventRegistrationId )" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + ")" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + ");" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Scheduled Events that need to be reset to pending" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistrationsToReset.AddRange(" );
            // Second pass: registrations whose scheduler is another registration with an
            // EventProcessId, where that scheduler is effective on or before the comparison
            // registration's date. The registration itself must still fall on or after the
            // comparison registration, by the same date, priority and added-time test as the first
            // pass.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EventRegistrations.Where( eventRegistration => eventRegistration.EventRegistrationId != comparisonEventRegistration.EventRegistrationId" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& eventRegistration.EffectiveDate >= comparisonEventRegistration.EffectiveDate" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& ( eventRegistration.ScheduledByEventRegistration != null" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& eventRegistration.ScheduledByEventRegistration.EventRegistrationId != comparisonEventRegistration.EventRegistrationId" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& eventRegistration.ScheduledByEventRegistration.EventProcessId != null" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& eventRegistration.ScheduledByEventRegistration.EffectiveDate <= comparisonEventRegistration.EffectiveDate" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& ( eventRegistration.ScheduledByEventRegistration.EventProcess.ExecutionPriority == null ||" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistration.ScheduledByEventRegistration.EffectiveDate != comparisonEventRegistration.EffectiveDate ||" );
            // Here the scheduler's priority is compared with <=, so a scheduler that runs no later
            // than the comparison registration on the same date qualifies. So does any scheduler
            // added after it. As above, a null comparison priority makes this comparison false.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistration.ScheduledByEventRegistration.EventProcess.ExecutionPriority.GetValueOrDefault() <= comparisonEventRegistration.EventProcess.ExecutionPriority ||" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistration.ScheduledByEventRegistration.AddedTime > comparisonEventRegistration.AddedTime" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + ")" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + ")" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& ( eventRegistration.EventProcess.ExecutionPriority == null ||" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistration.EffectiveDate != comparisonEventRegistration.EffectiveDate ||" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistration.EventProcess.ExecutionPriority.GetValueOrDefault() >= comparisonEventRegistration.EventProcess.ExecutionPriority ||" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistration.AddedTime > comparisonEventRegistration.AddedTime" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + ")" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "&& EventRegistration.IsReversible( eventRegistration.EventRegistrationId )" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + ")" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + ");" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Return the list" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return eventRegistrationsToReset;" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // ReverseEvent() method
            stringWriter.WriteLine();
            // Performs a single reversal. When asked, it reloads the reversal and records a
            // pending copy of the original event, together with the reversal's end time.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"protected void ReverseEvent( int eventRegistrationId, bool createPendingClone, {context.Project.ProjectName}User reversingUser ) {{" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            // SetToProcessingReversalEvents and SetToNotProcessingReversalEvents wrap the whole
            // reversal. Any early return added between them would skip the second call.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "CloneManager.SetToProcessingReversalEvents();" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Load the event being reversed" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var eventToReverseEventRegistration = EventRegistration.Load( eventRegistrationId );" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Reverse the event" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var reversalEventRegistration = EventRegistration.ReverseEvent( eventToReverseEventRegistration, reversingUser );" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// TODO: Move this to EventRegistration" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// If necessary, create a clone of the Original Event in the \"pending\" state" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( createPendingClone ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            // The reversal is loaded again by id, so CreatePendingClone and the Update below work
            // on a freshly loaded copy rather than the object EventRegistration.ReverseEvent
            // returned.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "reversalEventRegistration = EventRegistration.Load( reversalEventRegistration.EventRegistrationId );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "CreatePendingClone( eventToReverseEventRegistration, reversalEventRegistration, reversingUser );" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Update the ExecutionEndTime" );
            // CreatePendingClone has just set ResetToPendingEventRegistrationId on this same
            // object, so this Update writes that link and the end time in one call.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "reversalEventRegistration.ExecutionEndTime = DateTime.Now;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EventRegistration.Update( reversalEventRegistration );" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "CloneManager.SetToNotProcessingReversalEvents();" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // CreatePendingClone() method
            stringWriter.WriteLine();
            // Creates a pending copy of the original event with the same date, process, inputs and
            // scheduler, recorded as added by the reversing user. Its
            // AddedToCreateIntersectionEntry flag is set, so HasReferenceChanges reports it.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"protected void CreatePendingClone( EventRegistration originalEventRegistration, EventRegistration reversalEventRegistration, {context.Project.ProjectName}User reversingUser ) {{" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var pendingCloneEventRegistration = new EventRegistration {" );

            // Increase indentation for all members of the new block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "AddedByUser = reversingUser," );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"AddedByUserId = reversingUser.{context.IdentityToken.UniqueIdentifier}," );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "AddedToCreateIntersectionEntry = true," );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EffectiveDate = originalEventRegistration.EffectiveDate," );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EventProcessId = originalEventRegistration.EventProcessId," );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "InputsXml = originalEventRegistration.InputsXml," );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ScheduledByEventRegistrationId = originalEventRegistration.ScheduledByEventRegistrationId" );

            // Decrease indentation for all members of the new block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "};" );
            // Rather than using this instance, PopulateInstance loads the entity again by its
            // primary key. The copy is added to that fresh instance, and that instance is stored
            // with the reversal registration.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var refreshedEntityInstance = PopulateInstance( GetPrimaryKeyIdValue() );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "refreshedEntityInstance.AddEventRegistration( pendingCloneEventRegistration );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "refreshedEntityInstance.Store( reversalEventRegistration );" );
            stringWriter.WriteLine();
            // The copy's id is read only after Store has run. The assignment changes the reversal
            // object the caller passed in, and ReverseEvent then writes it with
            // EventRegistration.Update.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "reversalEventRegistration.ResetToPendingEventRegistrationId = pendingCloneEventRegistration.EventRegistrationId;" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // ReverseNextEvent() method
            stringWriter.WriteLine();
            // Uses the derived entity's GetNextEventRegistrationId to find the registration of the
            // next history version before the given registration, and reverses it only if
            // IsReversible allows. Otherwise nothing happens.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public void ReverseNextEvent( int eventRegistrationId, EventRegistration eventRegistration ) {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var nextEventRegistrationId = GetNextEventRegistrationId( eventRegistrationId, eventRegistration.EventRegistrationId );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( EventRegistration.IsReversible( nextEventRegistrationId ) ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EventRegistration.ReverseEvent( nextEventRegistrationId, eventRegistration );" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // ReverseEventChanges() method
            stringWriter.WriteLine();
            // eventOperation is a comma-separated list. "Insert,Update" runs ReverseInsertChanges
            // and then ReverseUpdateChanges, in the order listed. The matching is exact and
            // case-sensitive, and the switch has no default branch, so a token such as " Update"
            // with a leading space is silently skipped.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public void ReverseEventChanges( int eventId, string eventOperation, EventRegistration eventRegistration ) {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( EventRegistration.IsReversible( eventId ) ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var operations = eventOperation.Split( ',' );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "foreach ( var operation in operations ) {" );

            // Increase indentation for all members of the foreach block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "switch ( operation ) {" );

            // Increase indentation for all members of the switch block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "case \"Update\":" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ReverseUpdateChanges( eventId, eventRegistration );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "break;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "case \"Insert\":" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ReverseInsertChanges( eventId, eventRegistration );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "break;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "case \"Delete\":" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ReverseDeleteChanges( eventId, eventRegistration );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "break;" );

            // Decrease indentation for all members of the switch block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Decrease indentation for all members of the foreach block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#endregion" );

            // Clone Support
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#region Clone Support" );

            // IsAClone Property
            stringWriter.WriteLine();
            // SynchronizeProperties sets this to true on a copy unless the clone manager is
            // synchronizing the original. DetectPropertyChanges, DetectListPropertyChanges and
            // CloneUpdateRequired all test it.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal bool IsAClone { get; set; }" );

            // IsReadOnlyClone Property
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// A read only clone cannot be stored.  This prevents the user from potentially causing a concurrency exception." );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal bool IsReadOnlyClone { get; set; }" );

            // Clone() and Update Clone() methods
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public abstract BaseEntity Clone( BaseEntity newEntity, CloneManager cloneManager );" );
            // Each derived entity copies its own properties in these methods.
            // CreateNewCloneInstance supplies the empty instance of the concrete type that is
            // filled in.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public abstract BaseEntity UpdateClone( BaseEntity originalEntity, CloneManager cloneManager );" );

            // CreateNewCloneInstance() method
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal abstract BaseEntity CreateNewCloneInstance();" );

            // Store Clone Status
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private bool _hasBeenCloned;" );
            // Only a true answer is cached. While _hasBeenCloned is false, each read asks
            // HistoryCloneManager again; once it returns true, the property stays true for the
            // life of the instance.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal bool HasBeenCloned {" );

            // Increase indentation for all members of the property
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "get {" );

            // Increase indentation for all members of the get block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( !_hasBeenCloned ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();
            
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "_hasBeenCloned = HistoryCloneManager.HasBeenCloned( this );" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return _hasBeenCloned;" );

            // Decrease indentation for all members of the get block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Decrease indentation for all members of the property
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // CloneInstance() method
            stringWriter.WriteLine();
            // The HistoryCloneManager is created and disposed around a single clone. The cast uses
            // as, which gives null when this instance is not a T, and that null is what reaches
            // CloneInstance.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal T CloneInstance<T>() where T : BaseEntity {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "T cloneInstance;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using ( var cloneManager = new HistoryCloneManager() ) {" );

            // Increase indentation for all members of the using block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "cloneInstance = cloneManager.CloneInstance( this as T );" );

            // Decrease indentation for all members of the using block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return cloneInstance;" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            stringWriter.WriteLine();
            // True only for an original (not a clone) whose HasChanges reports changes. A clone is
            // never reported, however much it has changed.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal bool CloneUpdateRequired {" );

            // Increase indentation for all members of the property
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "get { return !IsAClone && HasChanges(); }" );

            // Decrease indentation for all members of the property
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // SynchronizeProperties() method
            stringWriter.WriteLine();
            // Copies the bookkeeping state from an entity to its new copy. This happens when
            // objects are not being copied, or when an enum is being copied. EventRegistrations
            // and AddedLinkedObjectIds are assigned, not copied, so both entities share those
            // lists.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected static void SynchronizeProperties( BaseEntity oldEntity, ref BaseEntity newEntity, CloneManager cloneManager ) {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( !cloneManager.IsCopyingObjects || cloneManager.IsCopyingEnum ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.EventRegistrationId = oldEntity.EventRegistrationId;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.EventRegistrations = oldEntity.EventRegistrations;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.HasBeenLoaded = oldEntity.HasBeenLoaded;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.HasBeenRestoredFromDelete = oldEntity.HasBeenRestoredFromDelete;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.InHistoryMode = oldEntity.InHistoryMode;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.ObjectId = oldEntity.ObjectId;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.InMemoryState = oldEntity.InMemoryState;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.OriginalValues = oldEntity.OriginalValues;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.TimeStamp = oldEntity.TimeStamp;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.IntersectionTableEntries = oldEntity.IntersectionTableEntries;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.BeingSerialized = oldEntity.BeingSerialized;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.ChangeAuditInProgress = oldEntity.ChangeAuditInProgress;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.IsNewListItem = oldEntity.IsNewListItem;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.LoadedTime = oldEntity.LoadedTime;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.OriginalAttributes = oldEntity.OriginalAttributes;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.AddedLinkedObjectIds = oldEntity.AddedLinkedObjectIds;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.HasBeenDeleted = oldEntity.HasBeenDeleted;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.IsReadOnlyClone = oldEntity.IsReadOnlyClone;" );
            stringWriter.WriteLine();
            // A new entity is marked as a clone unless the manager is synchronizing back into the
            // original, so an original updated from its clone keeps IsAClone false.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( !cloneManager.IsSynchronizingOriginal ) {" );

            // Increase indentation for all members of the if block
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newEntity.IsAClone = true;" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Decrease indentation for all members of the if block
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // SynchronizeComplexProperty() method
            stringWriter.WriteLine();
            // Protected static forwarding methods that let derived Clone and UpdateClone code call
            // the CloneManager's synchronization for one related entity or a list of them through
            // the base class.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected static T SynchronizeComplexProperty<T>( CloneManager cloneManager, T oldEntity, T newEntity ) where T : BaseEntity {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return cloneManager.SynchronizeComplexProperty(oldEntity, newEntity);" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // SynchronizeComplexProperties() method
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected static List<T> SynchronizeComplexProperties<T>( CloneManager cloneManager, List<T> oldEntities, List<T> newEntities ) where T : BaseEntity {" );

            // Increase indentation for all members of the method
            context.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return cloneManager.SynchronizeComplexProperties(oldEntities, newEntities);" );

            // Decrease indentation for all members of the method
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );


            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#endregion" );
            
            // Decrease indentation for all members of the class
            context.DecreaseTab();

            // These last two braces close the class and the namespace. They are written after the
            // matching DecreaseTab calls, so each lines up with the line that opened it.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Decrease indentation for all members of the namespace
            context.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Returns all the text written so far. OutputClass passes it unchanged to
            // FileWriter.Write.
            return stringWriter.ToString();
        }
    }
}
