/*
 * For one entity declaration, produces the text of an "Xml Support" region that holds four
 * generated static methods for rebuilding entity instances from XML nodes. GenerateSource collects
 * the region in a StringWriter and returns it as a string; nothing is written to disk here.
 * WriteXmlSupport sets the order: region start, LoadFromXmlNode, LoadListFromXmlNode,
 * CreateInstanceFromXmlNode, RestoreFromXmlNode, region end. Both public loaders pass each entity
 * element to CreateInstanceFromXmlNode. That method dispatches on the element name to derived
 * entity loaders, or falls back to loading by Id, by ObjectId, or by XML deserialization. Each
 * method writer changes indentation only on the object returned by CreateCopy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer {
    public class XmlSupportWriter {
        /// <summary>
        /// The generated code uses XmlNode, List, XmlSerializer and Convert, so the file it is
        /// inserted into must import the namespaces that declare them.
        /// </summary>
        public static string GenerateSource( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            var cSharpOutput = new StringWriter();
            WriteXmlSupport( cSharpOutput, sourceCodeContext, entityDeclarationNode );
            return cSharpOutput.ToString();
        }

        private static void WriteXmlSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            WriteOpenRegion( cSharpOutput, sourceCodeContext );
            WriteLoadFromXml( cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.IsADerivedEntity );
            WriteLoadListFromXml( cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.IsADerivedEntity );
            WriteCreateInstanceFromXmlNode( cSharpOutput, sourceCodeContext, entityDeclarationNode );
            WriteRestoreFromXml( cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name );
            WriteCloseRegion( cSharpOutput, sourceCodeContext );
        }

        private static void WriteOpenRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region Xml Support" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// For an entity named Customer this emits "public static Customer LoadFromXmlNode( XmlNode
        /// serializedCustomerXmlNode ) {". A derived entity also gets "new", which marks the method
        /// as hiding an inherited static member of the same name.
        /// </summary>
        private static void WriteLoadFromXml( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName, bool isADerivedEntity ) {
            var context = sourceCodeContext.CreateCopy();
            if ( isADerivedEntity ) {
                // These lines pass format arguments, so literal braces must be doubled as {{.
                // Lines written without arguments use a single brace, because WriteLine(string)
                // does no formatting.
                cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public new static {0} LoadFromXmlNode( XmlNode serialized{0}XmlNode ) {{", entityName );
            }
            else {
                cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public static {0} LoadFromXmlNode( XmlNode serialized{0}XmlNode ) {{", entityName );
            }
            context.IncreaseTab();
            // The generated loader treats its argument as a wrapper. A null node, or one with no
            // children, gives null; otherwise only FirstChild becomes an entity and any later
            // children are ignored.
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( serialized{0}XmlNode == null || serialized{0}XmlNode.ChildNodes.Count == 0 ) {{", entityName );
            context.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return null;" );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "else {" );
            context.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return CreateInstanceFromXmlNode( serialized{0}XmlNode.FirstChild );", entityName );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Unlike the single loader, the list loader returns an empty list rather than null for a
        /// null node. It adds one entry per child in document order, holding whatever
        /// CreateInstanceFromXmlNode returns for that child.
        /// </summary>
        private static void WriteLoadListFromXml( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName, bool isADerivedEntity ) {
            var context = sourceCodeContext.CreateCopy();
            if ( isADerivedEntity ) {
                cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public new static List<{0}> LoadListFromXmlNode( XmlNode serialized{0}XmlNode ) {{", entityName );
            }
            else {
                cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public static List<{0}> LoadListFromXmlNode( XmlNode serialized{0}XmlNode ) {{", entityName );
            }
            context.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var list = new List<{0}>();", entityName );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( serialized{0}XmlNode != null ) {{", entityName );
            context.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "foreach ( XmlNode childXmlNode in serialized{0}XmlNode.ChildNodes ) {{", entityName );
            context.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var item = CreateInstanceFromXmlNode( childXmlNode );" );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "list.Add( item );" );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return list;" );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        private static void WriteCreateInstanceFromXmlNode( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            var entityName = entityDeclarationNode.EntityQualifiedNameNode.Name;
            var context = sourceCodeContext.CreateCopy();
            // The generated dispatcher is private, so it is reached only through the two public
            // loaders of the same class.
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private static {0} CreateInstanceFromXmlNode( XmlNode serialized{0}XmlNode ) {{", entityName );
            context.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var entityTypeName = serialized{0}XmlNode.Name;", entityName );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "switch ( entityTypeName ) {" );
            context.IncreaseTab();
            // One case label is emitted for each derived entity declared in the body. The label
            // matches the XML element name against the derived entity's plain Name, while the call
            // goes through its ModelSpecificQualifiedName. With no derived entities, the switch
            // holds only default. Two derived entities with the same Name would produce duplicate
            // case labels, which C# rejects.
            foreach ( var derivedEntityDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes ) {
                cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "case \"{0}\":", derivedEntityDeclarationNode.EntityQualifiedNameNode.Name );
                context.IncreaseTab();
                // The derived loader expects the wrapper, not the entity element, because it reads
                // FirstChild itself. A copy of this element is placed alone in a fresh wrapper, so
                // the derived loader reads this element wherever it sits among its siblings.
                cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return {0}.LoadFromXmlNode( serialized{1}XmlNode.OwnerDocument.CreateElement( entityTypeName ).AppendChild( serialized{1}XmlNode.CloneNode( true ) ).ParentNode );", derivedEntityDeclarationNode.EntityQualifiedNameNode.ModelSpecificQualifiedName, entityName );
                // No break is emitted, because every case body ends in return, which satisfies
                // C#'s rule against falling through to the next label.
                context.DecreaseTab();
            }
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "default:" );
            context.IncreaseTab();
            // In the default branch, an Id child with nonzero text selects Load by that integer,
            // while a missing Id or an Id of 0 falls to the ObjectId path. For example,
            // <Customer><Id>42</Id></Customer> returns Load(42), and
            // <Customer><Id>0</Id><ObjectId>abc</ObjectId></Customer> calls Load with "abc".
            // Non-numeric Id text makes Convert.ToInt32 throw FormatException.
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var deserializedIdValue = 0;" );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( serialized{0}XmlNode.SelectSingleNode( \"Id\" ) != null ) {{", entityName );
            context.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "deserializedIdValue = Convert.ToInt32( serialized{0}XmlNode.SelectSingleNode( \"Id\" ).InnerText );", entityName );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( deserializedIdValue == 0 ) {" );
            context.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var deserializedObjectIdValue = serialized{0}XmlNode.SelectSingleNode( \"ObjectId\" ).InnerText;", entityName );
            // Load is called here with a string and later with an int, so the generated class must
            // accept both argument types. A null result from the ObjectId lookup sends the element
            // to RestoreFromXmlNode.
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var loadedObject = Load( deserializedObjectIdValue );" );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( loadedObject == null ) {" );
            context.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return RestoreFromXmlNode( serialized{0}XmlNode );", entityName );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "else {" );
            context.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return loadedObject;" );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "else {" );
            context.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return Load( deserializedIdValue );" );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            // Two decreases leave the default body and the switch body, so the switch's closing
            // brace sits at method-body depth; the last decrease then lines up the method's
            // closing brace.
            context.DecreaseTab();
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        private static void WriteRestoreFromXml( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName ) {
            var context = sourceCodeContext.CreateCopy();
            // A null node, or an element with empty InnerXml such as <Customer/>, gives null.
            // Otherwise the element's OuterXml, including its own tag, is deserialized.
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private static {0} RestoreFromXmlNode( XmlNode serialized{0}XmlNode ) {{", entityName );
            context.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( serialized{0}XmlNode == null ){{", entityName );
            context.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return null;", entityName );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "else if ( string.IsNullOrEmpty( serialized{0}XmlNode.InnerXml ) ) {{", entityName );
            context.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return null;" );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "else {" );
            context.IncreaseTab();
            // The serializer type is taken from an instance built with a bool argument, so the
            // generated entity must have a constructor accepting one. The result is cast back to
            // the entity type.
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return ( {0} )DeserializeFromXml( serialized{0}XmlNode.OuterXml, new XmlSerializer( new {0}( true ).GetType() ) );", entityName );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        private static void WriteCloseRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
            // The region end uses the passed context's indentation, the same as the region start.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
        }
    }
}
