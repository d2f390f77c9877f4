/*
 * Checks two data classes. TestFolderStructureData numbers each new node one above the node built
 * before it and starts it with an empty child list. TreeInfo keeps its own copies of the
 * dictionary and hashtable it is given, but the list objects stored inside them stay shared with
 * the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xunit;

namespace XmlForDB.Tests
{
    public class DataClassTests
    {
        [Fact]
        public void EachNewFolderNodeTakesTheNextIndexAndStartsWithNoChildren()
        {
            TestFolderStructureData first = new TestFolderStructureData();
            TestFolderStructureData second = new TestFolderStructureData();

            // The two nodes are built one after the other, so their indexes must differ by exactly
            // one.
            Assert.Equal(first.Index + 1, second.Index);
            Assert.Empty(second.Children);
        }

        [Fact]
        public void TreeInfoCopiesTheCollectionsButSharesTheirValues()
        {
            DateTime start = new DateTime(2026, 12, 14, 9, 30, 0);
            List<string> files = new List<string> { "a.log" };
            Dictionary<string, List<string>> linked = new Dictionary<string, List<string>> { { "t1", files } };
            Hashtable data = new Hashtable { { "key", files } };

            // The three changes that follow all happen after construction: the two new keys must
            // not reach the tree, while "b.log" does, because the list object itself is not
            // copied.
            TreeInfo tree = new TreeInfo("tree1", start, data, linked, "3");
            linked.Add("t2", new List<string>());
            data.Add("other", 1);
            files.Add("b.log");

            Assert.Equal("tree1", tree.TreeID);
            Assert.Equal(start, tree.TreeStartTime);
            Assert.Equal("3", tree.TestIndex);
            Assert.Equal(new[] { "t1" }, tree.LinkedFileNames.Keys);
            Assert.Equal(new[] { "key" }, tree.TreeData.Keys);
            // Assert.Same compares references, so this proves the stored value is the caller's
            // list and not a copy of it.
            Assert.Same(files, tree.LinkedFileNames["t1"]);
            Assert.Same(files, tree.TreeData["key"]);
        }
    }
}
