/*
 * Static readers that decode the automaton's binary records field by field; each consumes exactly
 * the bytes its record occupies, so Automa.Load and LexicAutoma.LoadLex must call them in the
 * format's order.
 */
using System.IO;

namespace ParserNet
{
    public static class AutomaReader
    {
        /// <summary>
        /// Has the Func&lt;BinaryReader, int&gt; shape that ListCollection.Load expects for int
        /// items.
        /// </summary>
        public static int ReadInt32(BinaryReader reader)
        {
            return reader.ReadInt32();
        }

        public static string ReadStringWithPrefix(this BinaryReader reader)
        {
            // The prefix counts chars, not bytes; the reader's encoding decides how many bytes
            // they take.
            int length = reader.ReadInt32();
            return new string(reader.ReadChars(length));
        }

        public static SymbolPathElement ReadSymbolPathElement(this BinaryReader reader)
        {
            SymbolPathElement element = new SymbolPathElement();
            element.PushState = (short)reader.ReadInt32();
            // Bits 0-7 hold the symbol id, bits 8-15 the alternative index, and bits 16-19 the
            // Begin, End, Loop and Recursive flags; for example 0x50203 gives symbol 3,
            // alternative 2, with Begin and Loop set.
            int info = reader.ReadInt32();
            element.SymbolId = info & 0xFF;
            element.AltIndex = (info >> 8) & 0xFF;
            element.Begin = ((info >> 16) & 1) == 1;
            element.End = ((info >> 17) & 1) == 1;
            element.Loop = ((info >> 18) & 1) == 1;
            element.Recursive = ((info >> 19) & 1) == 1;
            return element;
        }

        public static AutomaNextState ReadAutomaNextState(this BinaryReader reader)
        {
            // Each entry is three int32 values; only the low byte of the third decides IsPathList.
            return new AutomaNextState()
            {
                State = reader.ReadInt32(),
                PathListId = reader.ReadInt32(),
                IsPathList = (reader.ReadInt32() & 0xFF) != 0,
            };
        }

        public static AutomaState ReadAutomaState(this BinaryReader reader)
        {
            AutomaState state = new AutomaState();
            state.State = reader.ReadInt32();
            state.PopSymbolId = reader.ReadInt32();
            // One entry per token value 0..255, the range GetTransition indexes with.
            state.NextState = new AutomaNextState[0x100];
            for (int i = 0; i < 0x100; i++)
            {
                state.NextState[i] = AutomaReader.ReadAutomaNextState(reader);
            }
            return state;
        }
    }
}
