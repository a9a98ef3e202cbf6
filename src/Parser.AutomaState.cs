/*
 * Plain data holders for a loaded state and for the result of one transition lookup;
 * AutomaTransitionInfo keeps a reference back to its Automa so PathCount and GetPath can turn
 * stored path ids into SymbolPath objects.
 */
namespace ParserNet
{
    public class AutomaState
    {
        public int State;
        public int PopSymbolId;
        public AutomaNextState[] NextState;
    }

    public class AutomaTransitionInfo
    {
        public int NextState;
        public int PopSymbolId;
        public ListCollectionItem<int> PathIdList;
        public Automa Automa;

        public AutomaTransitionInfo()
        {
            PopSymbolId = Automa.NULL_SYMBOL_ID;
            // A fresh instance has no next state, so it counts as not valid.
            NextState = Automa.NULL_STATE_INDEX;
            PathIdList = null;
        }

        public bool IsValid
        {
            get
            {
                return NextState != Automa.NULL_STATE_INDEX;
            }
        }
        /// <summary>
        /// Reads PathIdList, which is null for a fresh instance and after a lookup with token -1,
        /// so check IsValid first.
        /// </summary>
        public int PathCount
        {
            get
            {
                return PathIdList.Count;
            }
        }
        public int GetPathId(int index)
        {
            return PathIdList[index];
        }
        public SymbolPath GetPath(int index)
        {
            return Automa.GetPath(PathIdList[index]);
        }
    }
}
