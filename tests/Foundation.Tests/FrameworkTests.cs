/*
 * Covers framework utilities: zipping and unzipping a folder tree, topological ordering with cycle
 * detection, and a collection indexed by two unique keys. It also tests a keyed collection built
 * from converted items, sectioned text saved as CDATA, one-occurrence string trimming, and the
 * code writer's separator handling. Tests that use the disk work under random temp paths and
 * delete them at the end.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Renravel.Common.Exception;
using VelroLor.Framework;
using VelroLor.Framework.CodeWriters;
using VelroLor.Framework.DataStructures;
using VelroLor.Framework.IO;
using VelroLor.Framework.Text;
using VelroLor.Framework.XML;
using Xunit;

namespace Foundation.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void ZipHelperZipsAFolderAndUnzipsItAgain()
        {
            var root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var source = Path.Combine(root, "source");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "beta");
            var zipFile = Path.Combine(root, "archive.zip");
            var target = Path.Combine(root, "target");
            Directory.CreateDirectory(target);

            // Zip takes the whole source tree, including the sub folder. Unzip restores paths
            // relative to that tree, so b.txt reappears under target/sub.
            ZipHelper.Zip(source, zipFile);
            ZipHelper.Unzip(zipFile, target);

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
            Directory.Delete(root, true);
        }

        [Fact]
        public void TopologicalSortPutsDependenciesFirstAndReportsCycles()
        {
            var dependencies = new Dictionary<string, string[]> { ["order"] = new[] { "customer", "product" }, ["customer"] = new[] { "country" }, ["product"] = new string[0], ["country"] = new string[0] };
            var rows = new List<string> { "order", "customer", "product", "country" };

            // Every row must follow its dependencies. order needs customer and product, and
            // customer needs country, so country comes first and order last; customer still comes
            // before product, as in the input list.
            rows.TopologicalSort(row => dependencies[row], true);

            Assert.Equal(new[] { "country", "customer", "product", "order" }, rows);
            // Making country depend on order closes the loop order, customer, country, order. The
            // test only checks that the item named by the exception is one of the rows.
            dependencies["country"] = new[] { "order" };
            var exception = Assert.Throws<CyclicDependencyException>(() => rows.TopologicalSort(row => dependencies[row], true));
            Assert.Contains(exception.Item, rows);
        }

        private class Pair
        {
            public string ClientId;
            public string ObjectId;
        }

        private class PairMap : MultiKeyedCollection<string, string, Pair>
        {
            public PairMap() : base(null, null, 10) { }

            /// <summary>
            /// Key1 is the client id and Key2 the object id; the collection keeps a separate lookup
            /// for each.
            /// </summary>
            protected override string GetKey1ForItem(Pair item) => item.ClientId;

            protected override string GetKey2ForItem(Pair item) => item.ObjectId;
        }

        [Fact]
        public void MultiKeyedCollectionFindsByEitherKeyAndRejectsDuplicates()
        {
            var map = new PairMap { new Pair { ClientId = "c1", ObjectId = "o1" } };

            Assert.Equal("o1", map.GetItemByKey1("c1").ObjectId);
            Assert.Equal("c1", map.GetItemByKey2("o1").ClientId);
            // The new pair has a fresh client id but repeats object id o1, so Add throws. The next
            // check shows the rejected item left no entry under c2.
            Assert.Throws<System.ArgumentException>(() => map.Add(new Pair { ClientId = "c2", ObjectId = "o1" }));
            Assert.False(map.ContainsKey1("c2"));
            // Removing by index must also remove the item's second key from its lookup.
            map.RemoveAt(0);
            Assert.False(map.ContainsKey2("o1"));
        }

        [Fact]
        public void ToDynamicKeyedCollectionKeysConvertedItems()
        {
            // One lambda takes the segment after the dot and the other upper-cases the text. The
            // expected lookup shows the stored value is the converted string, found under "ORDER".
            var names = new[] { "dbo.User", "sales.Order" }.ToDynamicKeyedCollection(name => name.Split('.')[1], qualified => qualified.ToUpper());

            Assert.Equal("SALES.ORDER", names["ORDER"]);
        }

        [Fact]
        public void SectionedScriptIsSavedAsCDataWithSeparators()
        {
            var script = new SectionedText("GO\n");
            script.AddSection("CREATE TABLE A\n");
            script.AddSection("CREATE TABLE B\n");
            var file = Path.GetTempFileName();

            // SectionsWithSeparator puts the "GO\n" separator only between sections. Two sections
            // therefore give A, separator, B, with no trailing separator.
            new XStreamingElement("Script", new XEnumerableCData(script.SectionsWithSeparator)).Save(file);

            // XElement.Value reads the CDATA content back as text, so the comparison checks the
            // exact characters written.
            Assert.Equal("CREATE TABLE A\nGO\nCREATE TABLE B\n", XElement.Load(file).Value);
            File.Delete(file);
        }

        [Fact]
        public void StringHelpersRemoveOneOccurrence()
        {
            // RemoveFirst strips only the leading occurrence and RemoveLast only the final one.
            // "CustomerIdId" keeps one "Id", and "a, b, " loses just its trailing separator.
            Assert.Equal("Save", "SP_Save".RemoveFirst("SP_"));
            Assert.Equal("CustomerId", "CustomerIdId".RemoveLast("Id"));
            Assert.Equal("a, b", "a, b, ".RemoveLast(", "));
            // From() followed by ToText() must give back the same string, space included.
            Assert.Equal("entity il", "entity il".From().ToText());
        }

        [Fact]
        public void CodeWriterRemovesOnlyTheSeparatorsItsRepeatsWrote()
        {
            using (var writer = new CodeWriter())
            {
                // After BeginIndent(2), every written line starts with two spaces.
                writer.BeginIndent(2);
                // With the separator placed before each item, the first item gets none and b gets
                // ", " in front; each item goes on its own line.
                writer.WriteSeparatedItems("{0}", new System.IConvertible[] { "a", "b" }, ", ", true, CodeWriter.SeparatorPosition.Before);
                // An empty item list written with false must output nothing and must leave the
                // previous call's separators alone, which the exact expected text checks.
                writer.WriteSeparatedItems("{0}", new System.IConvertible[0], ", ", false);

                Assert.Equal("  a" + System.Environment.NewLine + "  , b" + System.Environment.NewLine, writer.ToString());
            }
        }
    }
}
