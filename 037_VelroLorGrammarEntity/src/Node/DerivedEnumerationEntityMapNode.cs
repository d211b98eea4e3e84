/*
 * Abstract EnumerationEntityMapNode subtype that adds no members of its own.
 */
namespace VelroLor.Grammar.Entity.Node
{
	public abstract class DerivedEnumerationEntityMapNode : EnumerationEntityMapNode
	{
	}
}
