/*
 * Holds four flags that describe how one variable assignment is to be written: whether it is the
 * last one, whether it is a stand-alone statement, whether it is a local declaration, and whether
 * a comma is always added. Clone gives an independent copy by creating an empty instance and
 * copying each flag through the protected helper.
 */
using VelroLor.Grammar.Common.Interface;
using System;

namespace VelroLor.Grammar.Common.CodeContext
{
    public class VariableAssignmentContext : ICloneable
    {
        public bool IsLastAssignment { get; set; }

        public bool IsStandAloneStatement { get; set; }

        public bool IsLocalVariableDeclaration { get; set; }

        public bool AlwaysAddComma { get; set; }

        /// <summary>
        /// Unlike the Clone methods of the other contexts, this one is not virtual, so a subclass
        /// can hide it but cannot override it.
        /// </summary>
        public object Clone()
        {
            VariableAssignmentContext newVariableAssignmentContext = new VariableAssignmentContext();
            Clone(ref newVariableAssignmentContext, this);
            return newVariableAssignmentContext;
        }

        /// <summary>
        /// Copies all four flags. Because they are value types, the copy shares no state with the
        /// original.
        /// </summary>
        protected void Clone(ref VariableAssignmentContext newVariableAssignmentContext, VariableAssignmentContext originalVariableAssignmentContext)
        {
            newVariableAssignmentContext.AlwaysAddComma = originalVariableAssignmentContext.AlwaysAddComma;
            newVariableAssignmentContext.IsLastAssignment = originalVariableAssignmentContext.IsLastAssignment;
            newVariableAssignmentContext.IsLocalVariableDeclaration = originalVariableAssignmentContext.IsLocalVariableDeclaration;
            newVariableAssignmentContext.IsStandAloneStatement = originalVariableAssignmentContext.IsStandAloneStatement;
        }
    }
}
