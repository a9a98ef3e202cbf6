/*
 * Checks that OffsetList keeps indices across Clear, and that a DeriveNode children list sets and
 * clears Parent and Root on each node it gains or loses, whichever way the list changes.
 */
namespace ParserNet.Tests
{
    public class CollectionTests
    {
        [Fact]
        public void OffsetListCountsTheItemsHeldAfterClear()
        {
            var list = new OffsetList<int>();
            list[0] = 1;
            list[1] = 2;
            list[2] = 3;
            list.Clear();
            list[3] = 4;

            // Index 3 is still read as index 3 after Clear, and Count is 4 though only one item
            // was set since.
            Assert.Equal(4, list.Last());
            Assert.Equal(4, list.Count);
        }

        [Fact]
        public void ChildrenFollowTheirParentOnAddInsertSetRemoveAndClear()
        {
            var root = new DeriveNodeRoot(new CalcTreeParser(Parser.LoadAutoma(TestAutomata.Calc(false))), "12");
            // Node text is cut from the root's text "12": start index 0 by default to end index 1
            // inclusive gives "12", named by symbol 3, number.
            var a = new DeriveNode { SymbolId = 3, TextEnd = new TextPositionInfo { AbsoluteIndex = 1 } };
            var b = new DeriveNode();
            var c = new DeriveNode();

            root.Children.Add(a);
            root.Children.Insert(0, b);
            Assert.Equal(new[] { b, a }, root.Children);
            Assert.Same(root, a.Parent);
            Assert.Same(root, a.Root);
            Assert.Equal("number = 12", a.ToString());
            var subtree = new DeriveNode();
            subtree.Children.Add(new DeriveNode());
            root.Children.Add(subtree);
            // A subtree added under the root gets the root on its own children too.
            Assert.Same(root, subtree.Children[0].Root);
            root.Children.Remove(subtree);

            // Replacing by index detaches the old child a.
            root.Children[1] = c;
            Assert.Null(a.Parent);
            Assert.Null(a.Root);
            Assert.Same(root, c.Root);

            root.Children.Remove(b);
            Assert.Null(b.Parent);
            root.Children.Clear();
            Assert.Null(c.Parent);
            Assert.Null(c.Root);
        }
    }
}
