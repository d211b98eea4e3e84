/*
 * Compares variable declarations by VariableName alone, case-sensitively; the Distinct calls in
 * QueryBuilder use it to drop repeated names, keeping the first.
 */
using System.Collections.Generic;

using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity {
    public class VariableDeclarationNodeComparer : IEqualityComparer<VariableDeclarationNode> {
        public bool Equals(VariableDeclarationNode x, VariableDeclarationNode y) {
            return x.VariableName.Equals(y.VariableName);
        }

        public int GetHashCode(VariableDeclarationNode obj) {
            return obj.VariableName.GetHashCode();
        }        
    }
}
