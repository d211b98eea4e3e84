/*
 * Writes each column as a quoted string on its own line at the current indentation, adding a comma
 * after every column except the last.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ColumnsNode : global::VelroLor.Grammar.Process.Node.ColumnsNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var ColumnListSource = new StringWriter();

            int ColumnNumber = 1;
            foreach (var ColumnNode in ColumnNodes)
            {
                // A non-null NullableColumnName turns the entry into an alias such as "Name AS
                // Alias"; otherwise only the qualified column name is quoted.
                if (ColumnNode.NullableColumnName == null)
                {
                    ColumnListSource.Write("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\"{0}\"",
                        ColumnNode.ColumnName.FullyQualifiedName);
                }
                else
                {
                    ColumnListSource.Write("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\"{0} AS {1}\"",
                        ColumnNode.ColumnName.FullyQualifiedName, ColumnNode.NullableColumnName);
                }

                // ColumnNumber starts at 1, so with three columns, commas follow only the first
                // and second.
                if (ColumnNumber < ColumnNodes.Count)
                    ColumnListSource.Write(", ");

                ColumnListSource.WriteLine();

                ColumnNumber++;
            }

            return ColumnListSource.ToString();
        }

    }
}
