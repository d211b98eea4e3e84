/*
 * Checks how TagCollection raises CollectionChanged: copying it raises nothing, removing an item
 * reports the removed tag, and replacing an item by index reports the new tag.
 */
using System.Linq;
using MiriRa.Taxonomy;
using Xunit;

namespace Model.Tests
{
    public class ModelRuleTests
    {
        [Fact]
        public void TagListenersAreToldOnlyOfTagsThatChanged()
        {
            var tags = new TagCollection { new Tag("Sales", TagType.Category), new Tag("Old", TagType.Category) };
            var changes = 0;
            object removed = null;
            // Counts the events and keeps the first old item, which stays null for events that
            // carry no old items.
            tags.CollectionChanged += (sender, args) => { changes++; removed = args.OldItems?[0]; };

            // List's constructor copies a collection through its CopyTo.
            var copy = tags.ToList();

            Assert.Equal(2, copy.Count);
            Assert.Equal(0, changes);

            // Only this removal raises an event, and that event carries the removed Old tag.
            tags.RemoveAt(1);
            Assert.Equal("Old", ((Tag)removed).TagName);
        }

        [Fact]
        public void TagListenersAreToldOfAReplacedTag()
        {
            var tags = new TagCollection { new Tag("Sales", TagType.Category) };
            object added = null;
            tags.CollectionChanged += (sender, args) => added = args.NewItems?[0];

            tags[0] = new Tag("Orders", TagType.Category);

            Assert.Equal("Orders", ((Tag)added).TagName);
        }
    }
}
