using System.Linq;
using MiriRa.Taxonomy;
using Xunit;

namespace Model.Tests
{
    public class ModelRuleTests
    {
        [Fact]
        public void CopyingTagsLeavesListenersUntold()
        {
            var tags = new TagCollection { new Tag("Sales", TagType.Category) };
            var changes = 0;
            tags.CollectionChanged += (sender, args) => changes++;

            // List's constructor copies a collection through its CopyTo.
            var copy = tags.ToList();

            Assert.Equal("Sales", copy.Single().TagName);
            Assert.Equal(0, changes);
        }
    }
}
