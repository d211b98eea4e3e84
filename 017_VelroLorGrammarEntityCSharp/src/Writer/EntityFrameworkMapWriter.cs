/*
 * Generates the C# source of an Entity Framework 6 fluent-mapping class as plain text written to a
 * TextWriter. The output is built from using directives, a namespace line, an "internal class
 * <Entity>Map" line, one modelBuilder.Entity<Model.X>() statement per mapped property, Ignore
 * statements, and the closing braces. Every method is protected and static, keeps no state, and
 * must be called in order: usings, namespace, class declaration, mapping bodies, class closing
 * brace, then namespace closing brace. Indentation comes from a SourceCodeContext. Each method
 * indents through its CreateCopy result, and every loop pairs each IncreaseTab with a DecreaseTab.
 */
using System.Collections.Generic;
using System.IO;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer {
    /// <summary>
    /// Groups the text emitters for a generated mapping class. Nothing here compiles the emitted
    /// text, so a malformed template string only surfaces when the generated file is built.
    /// </summary>
    public class EntityFrameworkMapWriter {
        /// <summary>
        /// Writes three using directives and a blank line. The emitted chains call EF6 fluent API
        /// members such as HasPrecision and WillCascadeOnDelete, which the System.Data.Entity
        /// import makes available.
        /// </summary>
        protected static void WriteUsingSection(TextWriter cSharpOutput) {
            cSharpOutput.WriteLine("using System;");
            cSharpOutput.WriteLine("using System.ComponentModel.DataAnnotations.Schema;");
            cSharpOutput.WriteLine("using System.Data.Entity;");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// The doubled brace in the format string is an escaped literal brace. For example,
        /// entityNamespace "Shop" emits "namespace Shop.Repository.EFConfiguration {" at column
        /// zero, which WriteNamespaceClosingBrace later closes.
        /// </summary>
        protected static void WriteNamespace(TextWriter cSharpOutput, string entityNamespace) {
            cSharpOutput.WriteLine("namespace {0}.Repository.EFConfiguration {{", entityNamespace);
        }

        /// <summary>
        /// Places the class line one tab deeper than the passed context. For example, entityName
        /// "Order" emits "internal class OrderMap {", which WriteClassClosingBrace closes at the
        /// same depth when given the same context.
        /// </summary>
        protected static void WriteClassDeclaration(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName) {
            SourceCodeContext indentedSourceCodeContext = sourceCodeContext.CreateCopy();
            indentedSourceCodeContext.IncreaseTab();

            // "".PadLeft(n) yields n spaces, and every emitter uses this as its indentation
            // prefix.
            cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + "internal class {0}Map {{", entityName);
        }

        /// <summary>
        /// Emits one statement per node and nothing for an empty list. The modelBuilder line sits
        /// at the context's depth and the chained calls sit one tab deeper.
        /// </summary>
        protected static void WriteRequiredForTextProperties(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<VariableDeclarationNode> requiredTextVariableDeclarationNodes, string entityName) {
            SourceCodeContext indentedSourceCodeContext = sourceCodeContext.CreateCopy();

            foreach (VariableDeclarationNode variableDeclarationNode in requiredTextVariableDeclarationNodes) {
                cSharpOutput.WriteLine();
                // The generated code refers to the entity as Model.<entityName>, so that type must
                // exist under a Model namespace reachable from the generated namespace.
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<Model.{0}>()", entityName);

                indentedSourceCodeContext.IncreaseTab();
                // The lambda parameter is entityName passed through ToCamelCase and fills both {0}
                // slots, giving the shape ".Property( p => p.Title )".
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".Property( {0} => {0}.{1} )", entityName.ToCamelCase(), variableDeclarationNode.VariableName);

                // Only a variable named exactly "ObjectId" gets the length limit of 40 and
                // variable length. The comparison is case-sensitive, so "objectId" gets neither
                // call.
                if (variableDeclarationNode.VariableName == "ObjectId") {
                    cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".HasMaxLength( 40 )");
                    cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".IsVariableLength()");
                }

                // The semicolon ends the generated statement, so it must sit on the last chained
                // call of each statement.
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".IsRequired();");

                // Undoing the tab returns the copy to its starting depth, so the next node's
                // modelBuilder line lines up with this one.
                indentedSourceCodeContext.DecreaseTab();
            }
        }

        /// <summary>
        /// Maps each date property to a datetime2 column. Apart from the property selector, only
        /// HasColumnType is written, and no IsRequired call appears in the chain.
        /// </summary>
        protected static void WriteRequiredForDateProperties(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<VariableDeclarationNode> requiredDateVariableDeclarationNodes, string entityName) {
            SourceCodeContext indentedSourceCodeContext = sourceCodeContext.CreateCopy();

            foreach (VariableDeclarationNode variableDeclarationNode in requiredDateVariableDeclarationNodes) {
                cSharpOutput.WriteLine();
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<Model.{0}>()", entityName);

                indentedSourceCodeContext.IncreaseTab();
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".Property( {0} => {0}.{1} )", entityName.ToCamelCase(), variableDeclarationNode.VariableName);
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".HasColumnType( \"datetime2\" );");

                indentedSourceCodeContext.DecreaseTab();
            }
        }

        /// <summary>
        /// Optional decimals map the inner RawDecimal member, mark it optional and pin the column
        /// name to the variable name. Non-optional decimals map the property directly. Both
        /// branches then share the precision call.
        /// </summary>
        protected static void WriteMappingForDecimalProperties(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<VariableDeclarationNode> decimalVariableDeclarationNodes, string entityName) {
            SourceCodeContext indentedSourceCodeContext = sourceCodeContext.CreateCopy();

            foreach (VariableDeclarationNode variableDeclarationNode in decimalVariableDeclarationNodes) {
                cSharpOutput.WriteLine();
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<Model.{0}>()", entityName);

                indentedSourceCodeContext.IncreaseTab();

                if (variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional) {
                    cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".Property( {0} => {0}.{1}.RawDecimal )", entityName.ToCamelCase(), variableDeclarationNode.VariableName);
                    cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".IsOptional()");
                    // Without this call the column would take the default name EF builds for a
                    // nested member, not the variable name.
                    cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".HasColumnName( \"{0}\" )", variableDeclarationNode.VariableName);
                } else {
                    cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".Property( {0} => {0}.{1} )", entityName.ToCamelCase(), variableDeclarationNode.VariableName);
                }

                // Precision 18, 10 allows 18 digits in total with 10 after the point. Writing it
                // after the branch means both shapes end with the same terminating line.
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".HasPrecision( 18, 10 );");

                indentedSourceCodeContext.DecreaseTab();
            }
        }

        /// <summary>
        /// Every node is treated as nullable. It maps RawInteger, marks it optional and names the
        /// column after the variable, with no check of MarkedAsOptional.
        /// </summary>
        protected static void WriteMappingForNullableIntegerProperties(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<VariableDeclarationNode> nullableIntegerVariableDeclarationNodes, string entityName) {
            SourceCodeContext indentedSourceCodeContext = sourceCodeContext.CreateCopy();

            foreach (VariableDeclarationNode variableDeclarationNode in nullableIntegerVariableDeclarationNodes) {
                cSharpOutput.WriteLine();
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<Model.{0}>()", entityName);

                indentedSourceCodeContext.IncreaseTab();

                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".Property( {0} => {0}.{1}.RawInteger )", entityName.ToCamelCase(), variableDeclarationNode.VariableName);
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".IsOptional()");
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".HasColumnName( \"{0}\" );", variableDeclarationNode.VariableName);

                indentedSourceCodeContext.DecreaseTab();
            }
        }

        /// <summary>
        /// Same shape as the nullable integer emitter, but it maps RawDate and adds a datetime2
        /// column type before the column name.
        /// </summary>
        protected static void WriteMappingForNullableDateProperties(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<VariableDeclarationNode> nullableDateVariableDeclarationNodes, string entityName) {
            SourceCodeContext indentedSourceCodeContext = sourceCodeContext.CreateCopy();

            foreach (VariableDeclarationNode variableDeclarationNode in nullableDateVariableDeclarationNodes) {
                cSharpOutput.WriteLine();
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<Model.{0}>()", entityName);

                indentedSourceCodeContext.IncreaseTab();

                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".Property( {0} => {0}.{1}.RawDate )", entityName.ToCamelCase(), variableDeclarationNode.VariableName);
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".IsOptional()");
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".HasColumnType( \"datetime2\" )");
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".HasColumnName( \"{0}\" );", variableDeclarationNode.VariableName);
                // This trailing blank line, together with the leading one, leaves two blank lines
                // between consecutive nullable-date statements.
                cSharpOutput.WriteLine();

                indentedSourceCodeContext.DecreaseTab();
            }
        }

        /// <summary>
        /// Writes two statements per currency node. The first maps the amount from RawDecimal at
        /// precision 22, 6. The second maps the currency's Id. For example, variable "Price" yields
        /// columns "Price" and "PriceCurrencyDefinitionId".
        /// </summary>
        protected static void WriteMappingForCurrencyProperties(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<VariableDeclarationNode> currencyVariableDeclarationNodes, string entityName) {
            SourceCodeContext indentedSourceCodeContext = sourceCodeContext.CreateCopy();

            foreach (VariableDeclarationNode variableDeclarationNode in currencyVariableDeclarationNodes) {
                cSharpOutput.WriteLine();
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<Model.{0}>()", entityName);

                indentedSourceCodeContext.IncreaseTab();

                // Both branches emit the same Property line, and the only difference is the added
                // IsOptional call.
                if (variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional) {
                    cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".Property( {0} => {0}.{1}.RawDecimal )", entityName.ToCamelCase(), variableDeclarationNode.VariableName);
                    cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".IsOptional()");
                } else {
                    cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".Property( {0} => {0}.{1}.RawDecimal )", entityName.ToCamelCase(), variableDeclarationNode.VariableName);
                }

                // Precision 22, 6 allows 22 digits in total with 6 after the point.
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".HasPrecision( 22, 6 )");
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".HasColumnName( \"{0}\" );", variableDeclarationNode.VariableName);

                // The tab is undone before the second statement so its modelBuilder line starts at
                // the base depth again.
                indentedSourceCodeContext.DecreaseTab();
                cSharpOutput.WriteLine();
                
                // This line indents from the passed context, not the copy. The two agree only
                // while the copy's increases and decreases stay balanced.
                cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<Model.{0}>()", entityName);

                // Re-indents for the chained calls of the second statement, and DecreaseTab below
                // balances this call too.
                indentedSourceCodeContext.IncreaseTab();
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".Property( {0} => {0}.{1}.Id )", entityName.ToCamelCase(), variableDeclarationNode.VariableName);
                // The column name has "CurrencyDefinitionId" appended to the variable name, which
                // keeps it distinct from the amount column of the same property.
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".HasColumnName( \"{0}CurrencyDefinitionId\" );", variableDeclarationNode.VariableName);

                indentedSourceCodeContext.DecreaseTab();
            }
        }

        /// <summary>
        /// Maps each sequence property through its SequenceValue member. IsOptional is added only
        /// when the declared type is marked optional, and the column is always named after the
        /// variable.
        /// </summary>
        protected static void WriteMappingForSequenceProperties(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<VariableDeclarationNode> sequenceVariableDeclrationNodes, string entityName) {
            SourceCodeContext indentedSourceCodeContext = sourceCodeContext.CreateCopy();

            foreach (VariableDeclarationNode variableDeclarationNode in sequenceVariableDeclrationNodes) {
                cSharpOutput.WriteLine();
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<Model.{0}>()", entityName);

                indentedSourceCodeContext.IncreaseTab();

                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".Property( {0} => {0}.{1}.SequenceValue )", entityName.ToCamelCase(), variableDeclarationNode.VariableName);

                if (variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional) {
                    cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".IsOptional()");
                }

                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".HasColumnName( \"{0}\" );", variableDeclarationNode.VariableName);

                indentedSourceCodeContext.DecreaseTab();
            }
        }

        /// <summary>
        /// Same pattern as the sequence emitter, but it maps the RelativeFilePath member of each
        /// file-typed property.
        /// </summary>
        protected static void WriteMappingForALDENORFileProperties(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<VariableDeclarationNode> aldeNorFileVariableDeclarationNodes, string entityName) {
            SourceCodeContext indentedSourceCodeContext = sourceCodeContext.CreateCopy();

            foreach (VariableDeclarationNode variableDeclarationNode in aldeNorFileVariableDeclarationNodes) {
                cSharpOutput.WriteLine();
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<Model.{0}>()", entityName);

                indentedSourceCodeContext.IncreaseTab();

                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".Property( {0} => {0}.{1}.RelativeFilePath )", entityName.ToCamelCase(), variableDeclarationNode.VariableName);

                if (variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional) {
                    cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".IsOptional()");
                }

                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".HasColumnName( \"{0}\" );", variableDeclarationNode.VariableName);

                indentedSourceCodeContext.DecreaseTab();
            }
        }

        /// <summary>
        /// Same pattern again, mapping the EncryptedTextValue member, so the column holds that
        /// member's text under the variable's name.
        /// </summary>
        protected static void WriteMappingForSecuredTextProperties(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<VariableDeclarationNode> securedTextVariableDeclarationNodes, string entityName) {
            SourceCodeContext indentedSourceCodeContext = sourceCodeContext.CreateCopy();

            foreach (VariableDeclarationNode variableDeclarationNode in securedTextVariableDeclarationNodes) {
                cSharpOutput.WriteLine();
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<Model.{0}>()", entityName);

                indentedSourceCodeContext.IncreaseTab();

                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".Property( {0} => {0}.{1}.EncryptedTextValue )", entityName.ToCamelCase(), variableDeclarationNode.VariableName);

                if (variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional) {
                    cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".IsOptional()");
                }

                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".HasColumnName( \"{0}\" );", variableDeclarationNode.VariableName);

                indentedSourceCodeContext.DecreaseTab();
            }
        }

        /// <summary>
        /// Emits a one-way relationship for each node. An optional type uses HasOptional and any
        /// other uses HasRequired. Each statement is followed by WithMany() with no inverse
        /// collection, a foreign key property, and cascade delete disabled.
        /// </summary>
        protected static void WriteForeignKeyMappings(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<VariableDeclarationNode> foreignKeyMappingReferencedEntities, string entityName) {
            SourceCodeContext indentedSourceCodeContext = sourceCodeContext.CreateCopy();

            foreach (VariableDeclarationNode variableDeclarationNode in foreignKeyMappingReferencedEntities) {
                // For example, variable "Customer" yields foreign key property "CustomerId", which
                // the generated entity must declare.
                string foreignKeyPropertyName = string.Format("{0}Id", variableDeclarationNode.VariableName);

                cSharpOutput.WriteLine();
                // This line indents from the passed context, which matches the copy's depth at the
                // start of each pass because each IncreaseTab is undone below.
                cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<Model.{0}>()", entityName);

                indentedSourceCodeContext.IncreaseTab();

                if (variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional) {
                    cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".HasOptional( {0} => {0}.{1} )", entityName.ToCamelCase(), variableDeclarationNode.VariableName);
                } else {
                    cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".HasRequired( {0} => {0}.{1} )", entityName.ToCamelCase(), variableDeclarationNode.VariableName);
                }

                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".WithMany()");
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".HasForeignKey( {0} => {0}.{1} )", entityName.ToCamelCase(), foreignKeyPropertyName);
                // With cascade delete off, EF does not delete rows of this entity when the
                // referenced row is deleted.
                cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".WillCascadeOnDelete( false );");

                indentedSourceCodeContext.DecreaseTab();
            }
        }

        /// <summary>
        /// Writes a single statement telling EF not to map the entity's InMemoryState member to any
        /// column. There is no loop, so the copy's added tab is never undone and is simply dropped
        /// with the copy.
        /// </summary>
        protected static void WriteIgnoreForInMemoryStateProperty(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName) {
            SourceCodeContext indentedSourceCodeContext = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<Model.{0}>()", entityName);

            indentedSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".Ignore( {0} => {0}.InMemoryState );", entityName.ToCamelCase());
        }

        /// <summary>
        /// Unlike the other helpers, this one takes the output writer fourth and receives the
        /// lambda variable name from the caller instead of deriving it with ToCamelCase.
        /// </summary>
        protected static void WritePropertyIgnore(string entityName, string propertyName, string lambdaVariableName, TextWriter cSharpOutput, SourceCodeContext sourceCodeContext) {
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<Model.{0}>()", entityName);

            SourceCodeContext indentedSourceCodeContext = sourceCodeContext.CreateCopy();
            indentedSourceCodeContext.IncreaseTab();
            
            // Both format slots are caller-supplied. For example, lambda "o" and property "Total"
            // give ".Ignore( o => o.Total );".
            cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + ".Ignore( {0} => {0}.{1} );", lambdaVariableName, propertyName);
        }

        /// <summary>
        /// Writes the brace one tab deeper than the context, matching the depth
        /// WriteClassDeclaration used for the class line.
        /// </summary>
        protected static void WriteClassClosingBrace(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext) {
            SourceCodeContext indentedSourceCodeContext = sourceCodeContext.CreateCopy();
            indentedSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(indentedSourceCodeContext.CurrentIndentationAmount) + "}");
        }

        /// <summary>
        /// Writes a brace at column zero to close the line written by WriteNamespace.
        /// </summary>
        protected static void WriteNamespaceClosingBrace(TextWriter cSharpOutput) {
            cSharpOutput.WriteLine("}");
        }
    }
}
