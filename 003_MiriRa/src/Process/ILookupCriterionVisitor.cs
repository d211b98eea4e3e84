/*
 * Visitor over lookup criteria, with one overload each for simple, complex, list and descendant
 * criteria.
 */
#region

#endregion

namespace MiriRa.Process
{
    public interface ILookupCriterionVisitor
    {
        void Visit(SimpleCriterion simpleCriterion);

        void Visit(ComplexCriterion complexCriterion);

        void Visit(ListCriterion complexCriterion);

        void Visit(DescendantCriterion complexCriterion);
    }
}
