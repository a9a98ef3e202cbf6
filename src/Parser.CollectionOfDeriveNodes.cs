/*
 * A child collection that keeps each DeriveNode's Parent and Root in step with the node that owns
 * the collection: items take the owner as parent when added and lose it when removed or cleared.
 */
using System.Collections.ObjectModel;

namespace ParserNet
{
    public sealed class DeriveNodeCollection : Collection<DeriveNode>
    {
        DeriveNode _owner;

        internal DeriveNodeCollection(DeriveNode owner)
        {
            _owner = owner;
        }

        protected override void ClearItems()
        {
            foreach (DeriveNode item in this)
            {
                item.SetParent(null);
            }
            base.ClearItems();
        }

        protected override void InsertItem(int index, DeriveNode item)
        {
            // Adding a node already in this collection is ignored, so a node appears here at most
            // once; the node is not taken out of any other collection.
            if (Contains(item))
            {
                return;
            }
            item.SetParent(_owner);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].SetParent(null);
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, DeriveNode item)
        {
            // Same rule as InsertItem: an item already present anywhere in the list leaves the
            // slot unchanged.
            if (Contains(item))
            {
                return;
            }
            item.SetParent(_owner);
            if (index < Count)
            {
                this[index].SetParent(null);
            }
            base.SetItem(index, item);
        }
    }
}
