/*
 * Pairs a qualified name with a flag marking it as a base-type reference.
 */
using VelroLor.Grammar.Common;
using System;

namespace VelroLor.Grammar.Entity
{
    public class UsesStatement
    {
        public QualifiedName QualifiedName { get; set; }
        public Boolean IsBaseTypeReference { get; set; }
    }
}
