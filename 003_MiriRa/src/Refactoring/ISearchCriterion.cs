/*
 * Declares a criterion whose only member is a settable usage search scope.
 */
namespace MiriRa.Refactoring
{
    public interface ISearchCriterion
    {
        IUsageSearchScope SearchScope { get; set; }
    }
}
