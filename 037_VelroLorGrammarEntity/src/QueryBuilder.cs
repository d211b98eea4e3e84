/*
 * Generates C# source text that holds SQL SELECT statements over entity tables. Each SQL fragment
 * is written as a double-quoted C# string literal, indented by the context's current indentation,
 * and lines are chained with ' +' so the output forms one concatenated string expression. A flat
 * table gets a plain column list, and a leaf entity spread over several ascendant tables gets a
 * FROM/JOIN chain. A non-leaf entity gets one NULL-padded subquery per entity in its derived tree,
 * joined by UNION ALL. The column naming rules are repeated in each builder, and the common select
 * clause and the subqueries must agree on them for the union to line up.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Entity.Node;


namespace VelroLor.Grammar.Entity {
    
    public static class QueryBuilder {
        /// <summary>
        /// Treats variable declarations with the same VariableName as duplicates; the Distinct
        /// calls below use it, so a name repeated within one table's list is emitted only once.
        /// </summary>
        public static VariableDeclarationNodeComparer VariableDeclarationNodeComparer { get; private set; }

        /// <summary>
        /// Runs once, before first use of the class, so every builder call shares this one comparer
        /// instance.
        /// </summary>
        static QueryBuilder() {
            VariableDeclarationNodeComparer = new VariableDeclarationNodeComparer();
        }

        /// <summary>
        /// Same as the three-argument overload with no InstanceType literal column.
        /// </summary>
        public static StringBuilder BuildSelectSqlQueryForEntityNode(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode) {
            return BuildSelectSqlQueryForEntityNode(sourceCodeContext, entityDeclarationNode, false);
        }

        /// <summary>
        /// Builds a query over the entity's own table: SELECT, an optional InstanceType literal,
        /// TimeStamp, one bracketed column per variable from
        /// NonChildEntityListVariableDeclarationNodes, then FROM [schema].[name]. The text ends in
        /// a closing quote with no trailing ' +', so the caller decides what follows.
        /// </summary>
        public static StringBuilder BuildSelectSqlQueryForEntityNode(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode, bool withEntityType) {
            var result = new StringBuilder();

            result.Append("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\"SELECT ");

            // Adds the entity name as a constant column: an entity Order yields 'Order' AS
            // InstanceType.
            if(withEntityType) {
                result.Append(string.Format("'{0}' AS InstanceType, ", entityDeclarationNode.EntityQualifiedNameNode.Name));
            }
            // Ends the first literal with ' +', so the column list starts a fresh literal on the
            // next line.
            result.AppendLine(" TimeStamp, \" +");

            result.Append("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\"");
            foreach(var variableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.NonChildEntityListVariableDeclarationNodes){
                // A parent reference is read from the column named by NameOfParentId, not from the
                // variable name.
                if(variableDeclarationNode.IsReferenceToTheParentEntity) {
                    result.AppendFormat("[{0}], ", variableDeclarationNode.NameOfParentId);
                    continue;
                }
                else if(variableDeclarationNode.IsAnEntityReference || variableDeclarationNode.IsADerivedChildEntityReference || variableDeclarationNode.VariableName == "EventRegistration") {
                    result.AppendFormat("[{0}Id], ", variableDeclarationNode.VariableName);
                    continue;
                }
                result.AppendFormat("[{0}], ", variableDeclarationNode.VariableName);
                // A Currency or NullableCurrency variable spans two columns: a variable Price
                // yields [Price], [PriceCurrencyDefinitionId].
                if(variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "Currency" || variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "NullableCurrency") {
                    result.AppendFormat("[{0}CurrencyDefinitionId], ", variableDeclarationNode.VariableName);
                }                                
            }
                        
            // Every column was written with a trailing ', ', so the last comma is the one after
            // the final column, and removing it leaves a space before the closing quote. With no
            // columns, the comma after TimeStamp is the one removed.
            var lastIndexOfComma = result.ToString().LastIndexOf(',');
            if(lastIndexOfComma != -1) {
                result.Remove(lastIndexOfComma, 1);
            }
            result.AppendLine("\" +");
            // The FROM literal is not followed by ' +'.
            result.AppendFormat("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\"FROM [{0}].[{1}] \"", entityDeclarationNode.EntityQualifiedNameNode.SchemaName, entityDeclarationNode.EntityQualifiedNameNode.Name);

            return result;
        }

        /// <summary>
        /// Builds a query for an entity whose columns lie in the tables of
        /// AscendantVariableDeclarationNodeListCollection, keyed by a bracketed schema-and-table
        /// name. Columns are table-qualified, tables are joined on the entity's id property, and
        /// the select is wrapped as SELECT * FROM (...) Results. Unlike the flat query, no
        /// TimeStamp column is added.
        /// </summary>
        public static StringBuilder BuildSelectSqlQueryForLeafEntityNode(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode,bool withEntityType) {
            var result = new StringBuilder();            
            var fromClause = new StringBuilder();

            // True only for a derived child entity spanning more than one table; in that case,
            // variables flagged IsAParentReferenceForDerivedChild are left out of every table's
            // column list.
            var ownsHierarchyTable = DerivedEntityDetail.IsADerivedChildEntity(entityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName) && entityDeclarationNode.AscendantVariableDeclarationNodeListCollection.Count > 1;
            // Walks the collection in reverse, so its last entry is the first table: it gets the
            // FROM, and each later table is joined against the entity's own [schema].[name].
            foreach(var pair in entityDeclarationNode.AscendantVariableDeclarationNodeListCollection.Reverse()) {
                var variableDeclarationSchemaAndEntityName = pair.Key;
                var variableDeclarationNodeList = pair.Value;
                // A table with no variables adds no select line but still takes part in the
                // FROM/JOIN chain below.
                if(variableDeclarationNodeList.Count > 0) {
                    result.Append("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\"");
                    var tableNameWithoutSchemaName = variableDeclarationSchemaAndEntityName.Replace("[", string.Empty).Replace("]",string.Empty);
                    // The alias is the text after the first dot once brackets are stripped:
                    // [Sales].[Order] becomes Sales.Order and then Order, giving columns such as
                    // [Order].[Total].
                    var tableAlias = tableNameWithoutSchemaName.Substring(tableNameWithoutSchemaName.IndexOf('.') + 1);
                    if(ownsHierarchyTable) {
                        variableDeclarationNodeList = variableDeclarationNodeList.Where(variableDeclarationNode => !variableDeclarationNode.IsAParentReferenceForDerivedChild).ToList();
                    }  
                    // Child list and child entity references have no column here, so they are
                    // skipped after duplicate names are dropped; for duplicates, the first
                    // occurrence wins.
                    foreach(var variableDeclarationNode in variableDeclarationNodeList.Distinct(VariableDeclarationNodeComparer).Where(variableDeclarationNode => !variableDeclarationNode.IsAChildListReference && !variableDeclarationNode.IsAChildEntityReference)) {
                        if(variableDeclarationNode.IsReferenceToTheParentEntity) {
                            // Parent reference, qualified by the alias: [Order].[ParentOrderId]
                            // when NameOfParentId is ParentOrderId.
                            result.AppendFormat("[{0}].[{1}], ", tableAlias, variableDeclarationNode.NameOfParentId);
                            continue;
                        }
                        else if(variableDeclarationNode.IsAnEntityReference || variableDeclarationNode.IsADerivedChildEntityReference || variableDeclarationNode.VariableName == "EventRegistration") {
                            // Foreign key form, as in the flat query but qualified by the table
                            // alias.
                            result.AppendFormat("[{0}].[{1}Id], ", tableAlias, variableDeclarationNode.VariableName);
                            continue;
                        }
                        result.AppendFormat("[{0}].[{1}], ", tableAlias, variableDeclarationNode.VariableName);
                        // Currency types add the qualified currency-definition column right after
                        // the value column.
                        if(variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "Currency" || variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "NullableCurrency") {
                            result.AppendFormat("[{0}].[{1}CurrencyDefinitionId], ", tableAlias, variableDeclarationNode.VariableName);
                        }                    
                        
                    }  
                    // All columns of one table form one literal line ending in ' +'.
                    result.AppendLine("\" +");
                }
                fromClause.Append("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\"");
                // The first pass has appended only the indentation and an opening quote; at an
                // indentation of 16 that is 17 characters, which selects FROM for the first table,
                // while every later pass finds a longer builder and writes a JOIN.
                if(fromClause.Length == 17) {
                    fromClause.AppendFormat("FROM {0}",variableDeclarationSchemaAndEntityName);                   
                }
                else {
                    // For an entity SpecialOrder in schema Sales with id property Id, a table
                    // [Sales].[Order] gives JOIN [Sales].[Order] ON [Sales].[Order].Id =
                    // [Sales].[SpecialOrder].Id.
                    fromClause.AppendFormat("JOIN {0} ON {0}.{1} = [{2}].[{3}].{1}", variableDeclarationSchemaAndEntityName, entityDeclarationNode.NameOfIdProperty, entityDeclarationNode.EntityQualifiedNameNode.SchemaName, entityDeclarationNode.EntityQualifiedNameNode.Name);
                }
                // Every FROM/JOIN line ends in a space, a closing quote, ' +' and a line break;
                // the last one is trimmed below.
                fromClause.AppendLine(" \" +");      
            }

            // The SELECT keyword and the optional InstanceType are built apart and put in front of
            // the column lines only after the loop; this literal carries no indentation.
            var selectClause = new StringBuilder("\"SELECT ");
            if(withEntityType) {
                selectClause.Append(string.Format("'{0}' AS InstanceType, ", entityDeclarationNode.EntityQualifiedNameNode.Name));                
            }                        
            selectClause.AppendLine("\" +");          
            result.Insert(0, selectClause);                 

            // Runs before the FROM text is joined in, so the last comma found is the one after the
            // final column.
            var lastIndexOfComma = result.ToString().LastIndexOf(',');
            if(lastIndexOfComma != -1) {
                result.Remove(lastIndexOfComma, 1);
            }

            // Drops the last four characters, which with a two-character line break are the ' +'
            // and the break, so the chain ends in a closing quote and the wrapping line below can
            // add its own ' +'.
            fromClause.Remove(fromClause.Length - 4, 4);

            var returnValue = new StringBuilder();
            // Wraps the inner select so it can be read as a derived table with the alias Results.
            returnValue.AppendLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\"SELECT *\" +");
            returnValue.AppendLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\" FROM (\" +");
            // Only the first line of the inner select gets this extra indentation; the remaining
            // lines keep their own.
            returnValue.AppendLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + result.Append(fromClause) + " +");
            returnValue.Append("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\") Results\"");
            return returnValue;
        }

        /// <summary>
        /// Builds the query for an entity that has derived entities: the UNION ALL of one select
        /// per entity in its tree, wrapped as SELECT * FROM (...) Results.
        /// </summary>
        public static StringBuilder BuildSelectSqlQueryForNonLeafEntityNode(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode) {
            StringBuilder result = new StringBuilder();
            result.AppendLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\"SELECT *\" +");
            result.AppendLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\" FROM (\" +");
            result.Append(BuildSelectSqlQueryForEntityTree(sourceCodeContext, entityDeclarationNode));
            result.Append("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\") Results\"");
            return result;
        }
        

        /// <summary>
        /// Builds the innermost select for one entity of a tree: the InstanceType literal, the
        /// entity's own table-qualified columns, and NULL placeholders for the other master-list
        /// columns, so that each UNION ALL branch has the same shape. nullColumnList starts as the
        /// master list minus child entity references, and it loses each name this entity's tables
        /// supply.
        /// </summary>
        public static StringBuilder BuildSubquery(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode, List<VariableDeclarationNode> masterVariableDeclarationNodeList) {
            var result = new StringBuilder();
            var fromClause = new StringBuilder();
            var nullColumnList = new List<VariableDeclarationNode>(masterVariableDeclarationNodeList.Where(variableDeclarationNode => !variableDeclarationNode.IsAChildEntityReference));

            result.AppendLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + string.Format("\"SELECT '{0}' AS InstanceType, \" +", entityDeclarationNode.EntityQualifiedNameNode.Name));

            var ownsHierarchyTable = DerivedEntityDetail.IsADerivedChildEntity(entityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName) && entityDeclarationNode.AscendantVariableDeclarationNodeListCollection.Count > 1;
            // Same table walk and FROM/JOIN chain as the leaf query. Unlike there, parent
            // references get no special column, and child list and child entity references are
            // skipped in the select but still strike their name from the null list.
            foreach(var pair in entityDeclarationNode.AscendantVariableDeclarationNodeListCollection.Reverse()) {
                var variableDeclarationSchemaAndEntityName = pair.Key;
                var variableDeclarationNodeList = pair.Value;
                if(variableDeclarationNodeList.Count > 0) {
                    result.Append("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\"");
                    var tableNameWithoutSchemaName = variableDeclarationSchemaAndEntityName.Replace("[", string.Empty).Replace("]",string.Empty);
                    var tableAlias = tableNameWithoutSchemaName.Substring(tableNameWithoutSchemaName.IndexOf('.') + 1);
                    if(ownsHierarchyTable) {
                        variableDeclarationNodeList = variableDeclarationNodeList.Where(variableDeclarationNode => !variableDeclarationNode.IsAParentReferenceForDerivedChild).ToList();
                    }
                    foreach(var variableDeclarationNode in variableDeclarationNodeList.Distinct(VariableDeclarationNodeComparer)) {                        
                        // Foreign key form; references produce only this column, never the plain
                        // or currency one.
                        if(variableDeclarationNode.IsAnEntityReference || variableDeclarationNode.IsADerivedChildEntityReference || variableDeclarationNode.VariableName == "EventRegistration") {
                            result.AppendFormat("[{0}].[{1}Id], ", tableAlias, variableDeclarationNode.VariableName);
                        }
                        else if(!variableDeclarationNode.IsAChildListReference && !variableDeclarationNode.IsAChildEntityReference) {
                            result.AppendFormat("[{0}].[{1}], ", tableAlias, variableDeclarationNode.VariableName);
                            if(variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "Currency" || variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "NullableCurrency") {
                                result.AppendFormat("[{0}].[{1}CurrencyDefinitionId], ", tableAlias, variableDeclarationNode.VariableName);
                            }                    
                        }

                        // remove columns that are part of the null columns list.
                        nullColumnList.RemoveAll(nullColumnVariableDeclarationNode => nullColumnVariableDeclarationNode.VariableName == variableDeclarationNode.VariableName);
                    }
                    result.AppendLine("\" +");
                }
                fromClause.Append("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\"");
                // As in the leaf query, the 17-character check picks FROM for the first table at
                // an indentation of 16.
                if(fromClause.Length == 17) {
                    fromClause.AppendFormat("FROM {0}",variableDeclarationSchemaAndEntityName);                   
                }
                else {
                    fromClause.AppendFormat("JOIN {0} ON {0}.{1} = [{2}].[{3}].{1}", variableDeclarationSchemaAndEntityName, entityDeclarationNode.NameOfIdProperty, entityDeclarationNode.EntityQualifiedNameNode.SchemaName, entityDeclarationNode.EntityQualifiedNameNode.Name);
                }
                fromClause.AppendLine(" \" +");      
            }
            
            // add null columns
            result.Append("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\"");
            // Names each master column not supplied by this entity so it matches the common
            // select: an entity reference Customer yields NULL AS CustomerId, and a Currency
            // variable Price yields NULL AS [Price], NULL AS PriceCurrencyDefinitionId. A
            // non-reference variable that has a ParentEntityQualifiedName gets no placeholder.
            foreach(var variableDeclarationNode in nullColumnList) {
                if(variableDeclarationNode.IsAnEntityReference || variableDeclarationNode.IsADerivedChildEntityReference || variableDeclarationNode.VariableName == "EventRegistration") {
                    result.AppendFormat("NULL AS {0}Id, ", variableDeclarationNode.VariableName);
                }
                else if(variableDeclarationNode.ParentEntityQualifiedName == null) {
                    result.AppendFormat("NULL AS [{0}], ", variableDeclarationNode.VariableName);
                    if(variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "Currency" || variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "NullableCurrency") {
                        result.AppendFormat("NULL AS {0}CurrencyDefinitionId, ", variableDeclarationNode.VariableName);
                    }                        
                }
            }
            // Closes the placeholder literal even when nothing was written, which leaves a literal
            // holding only a space.
            result.AppendLine(" \" +");      
            
            // The last comma belongs to the final placeholder or, if there are none, to the last
            // own column.
            var lastIndexOfComma = result.ToString().LastIndexOf(',');
            if(lastIndexOfComma != -1) {
                result.Remove(lastIndexOfComma, 1);
            }

            // Trims the final ' +' and line break; the caller adds ' +' after the returned text.
            fromClause.Remove(fromClause.Length - 4, 4);

            return result.Append(fromClause);
        }

        /// <summary>
        /// Builds the body of the union: the common select clause is computed once from the master
        /// list, the recursive overload appends one block per entity with a UNION ALL line after
        /// each, and the final UNION ALL line is then cut.
        /// </summary>
        static string BuildSelectSqlQueryForEntityTree(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode) {
            var masterVariableDeclarationNodeList = entityDeclarationNode.MasterVariableDeclarationNodeList;
            var commonSelectClause = BuildCommonSelectClause(sourceCodeContext, masterVariableDeclarationNodeList).ToString();
            var result = BuildSelectSqlQueryForEntityTree(sourceCodeContext, entityDeclarationNode, masterVariableDeclarationNodeList, commonSelectClause);
            // The cut spans the indentation, UNION_ALL_LINE_TEXT and two line-break characters,
            // which is exactly the last line written; at an indentation of 16 that is 16 + 14 + 2
            // = 32 characters.
            result.Remove(result.Length - UNION_ALL_LINE_TEXT.Length - 2 - sourceCodeContext.CurrentIndentationAmount, UNION_ALL_LINE_TEXT.Length + 2 + sourceCodeContext.CurrentIndentationAmount);
            return result.ToString();
        }

        /// <summary>
        /// Emits blocks depth first: the shared outer SELECT, FROM (, the entity's subquery, its
        /// NOT EXISTS filters, ) NameTable and UNION ALL, then the blocks of each derived entity in
        /// order. Every block reuses the same commonSelectClause and master list, so all branches
        /// select the same columns.
        /// </summary>
        static StringBuilder BuildSelectSqlQueryForEntityTree(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode, List<VariableDeclarationNode> masterVariableDeclarationNodeList, string commonSelectClause) {
            var result = new StringBuilder();
            result.Append(commonSelectClause);
            result.AppendLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\" FROM ( \" +");
            // The subquery ends in a closing quote, so ' +' is added here to chain it to the
            // filters or to the closing line.
            result.AppendLine(string.Format("{0} +", BuildSubquery(sourceCodeContext, entityDeclarationNode, masterVariableDeclarationNodeList)));
            var whereClause = BuildWhereClause(sourceCodeContext, entityDeclarationNode);
            if (whereClause.Length > 0)
            {
                // Every filter from BuildWhereClause starts with AND, and only the first becomes
                // WHERE. Replace with a start of 17 and a count of 3 looks only at those three
                // characters, which hold the first AND when the indentation is 16 spaces plus the
                // opening quote.
                whereClause.Replace("AND", "WHERE", 17, 3);
            }
            result.Append(whereClause);
            // Gives each branch its own alias, e.g. ) OrderTable.
            result.AppendLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + string.Format("\") {0}Table \" +", entityDeclarationNode.EntityQualifiedNameNode.Name));
            result.AppendLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + UNION_ALL_LINE_TEXT);
            foreach(var derivedEntityDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes) {
                result.Append(BuildSelectSqlQueryForEntityTree(sourceCodeContext, derivedEntityDeclarationNode, masterVariableDeclarationNodeList, commonSelectClause));
            }
            return result;
        }

        /// <summary>
        /// For every descendant of the entity, recursively, adds AND NOT EXISTS (SELECT * FROM
        /// [schema].[descendant] WHERE [descendant].Id = [root].Id), so this entity's branch keeps
        /// only rows whose id has no match in any descendant table. rootEntityName defaults to the
        /// entity's own name and is passed unchanged down the recursion.
        /// </summary>
        static StringBuilder BuildWhereClause(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode, string rootEntityName = null) {
            var result = new StringBuilder();
            if(rootEntityName == null) {
                rootEntityName = entityDeclarationNode.EntityQualifiedNameNode.Name;
            }
            foreach(var derivedEntityDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes) {
                result.AppendLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\"AND NOT EXISTS (\" +");
                result.AppendLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\"SELECT *\" +");
                result.AppendLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + string.Format("\" FROM [{0}].[{1}] \" +", derivedEntityDeclarationNode.EntityQualifiedNameNode.SchemaName, derivedEntityDeclarationNode.EntityQualifiedNameNode.Name));
                // The id property name comes from the entity whose derived entities are being
                // listed, not from the descendant itself.
                result.AppendLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + string.Format("\" WHERE [{0}].{1} = [{2}].{1} \" +", derivedEntityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.NameOfIdProperty, rootEntityName));
                result.AppendLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\") \" +");
                result.Append(BuildWhereClause(sourceCodeContext, derivedEntityDeclarationNode, rootEntityName));
            }

            return result;
        }

        /// <summary>
        /// Builds the outer SELECT list shared by all union branches: InstanceType, then each
        /// master variable that is not a child list or child entity reference, named as the
        /// subqueries name them. References become NameId without brackets, and currency types add
        /// NameCurrencyDefinitionId.
        /// </summary>
        static StringBuilder BuildCommonSelectClause(SourceCodeContext sourceCodeContext, List<VariableDeclarationNode> masterVariableDeclarationNodeList) {
            var result = new StringBuilder();
            result.AppendLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\"SELECT InstanceType, \" +");
            result.Append("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\"");
            foreach(var variableDeclarationNode in masterVariableDeclarationNodeList) {
                if(!variableDeclarationNode.IsAChildListReference && !variableDeclarationNode.IsAChildEntityReference) {
                    // References take the Id form and skip the plain column below.
                    if(variableDeclarationNode.IsAnEntityReference || variableDeclarationNode.IsADerivedChildEntityReference || variableDeclarationNode.VariableName == "EventRegistration") {
                        result.AppendFormat("{0}Id, ", variableDeclarationNode.VariableName);
                        continue;
                    }                    
                }
                
                if(!variableDeclarationNode.IsAChildListReference && !variableDeclarationNode.IsAChildEntityReference) {
                    result.AppendFormat("[{0}], ", variableDeclarationNode.VariableName);
                    if(variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "Currency" || variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "NullableCurrency") {
                        result.AppendFormat("{0}CurrencyDefinitionId, ", variableDeclarationNode.VariableName);
                    }
                }
            }
            result.AppendLine("\" +");
            // Removes the comma after the last column; with no columns, it is the one after
            // InstanceType.
            var lastIndexOfComma = result.ToString().LastIndexOf(',');
            if(lastIndexOfComma != -1) {
                result.Remove(lastIndexOfComma, 1);
            }
            return result;
        }

        /// <summary>
        /// Text of each UNION ALL line; its length is also used to cut off the final one.
        /// </summary>
        const string UNION_ALL_LINE_TEXT = "\"UNION ALL \" +";
    }
}
