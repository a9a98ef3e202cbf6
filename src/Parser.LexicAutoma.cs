/*
 * Extends Automa with a lexer header and per-symbol token tables, loaded from a file, a byte array
 * or a reader. LoadLex checks its own header, lets Automa.Load read the shared automaton body,
 * then reads one SymbolInfo per symbol and finally builds TokenNameList, which LexicParser uses to
 * name tokens.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace ParserNet
{
    public class LexicAutoma : Automa
    {
        private const int LEXIC_BIN_MAGIC = 0x3158454C;
        private const int LEXIC_BIN_VERSION = 1;
        
        public SymbolInfo[] LexSymbols;
        public List<string> TokenNameList;

        public static LexicAutoma LoadLex(string fileName)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName), Encoding.Unicode))
            {
                return LoadLex(reader);
            }
        }

        public static LexicAutoma LoadLex(byte[] resource)
        {
            using (MemoryStream stream = new MemoryStream(resource))
            {
                return LoadLex(new BinaryReader(stream, Encoding.Unicode));
            }
        }

        public static LexicAutoma LoadLex(BinaryReader reader)
        {
            if (reader.ReadInt32() != LEXIC_BIN_MAGIC)
            {
                throw new Exception("Invalid lexic format.");
            }

            if (reader.ReadByte() != LEXIC_BIN_VERSION)
            {
                throw new Exception("Lexic format version not supported.");
            }

            LexicAutoma automa = new LexicAutoma();
            // The base format follows directly, including its own magic number and version byte.
            automa.Load(reader);
            int count = reader.ReadInt32();
            automa.LexSymbols = new SymbolInfo[count];
            for (int i = 0; i < count; i++)
            {
                // LexSymbols holds structs, so these writes go straight into the array elements;
                // each record is a Referenced byte, an Included byte, a token count, then an id
                // and prefixed terminal text per token.
                automa.LexSymbols[i].Referenced = (reader.ReadByte() != 0);
                automa.LexSymbols[i].Included = (reader.ReadByte() != 0);
                int tokenCount = reader.ReadInt32();
                automa.LexSymbols[i].TokenInfo = new LexicTokenInfo[tokenCount];
                for (int n = 0; n < tokenCount; n++)
                {
                    automa.LexSymbols[i].TokenInfo[n].Token = reader.ReadInt32();
                    automa.LexSymbols[i].TokenInfo[n].Terminal = reader.ReadStringWithPrefix();
                }
            }
            automa.CreateNameCache();
            return automa;
        }
        
        /// <summary>
        /// Flattens terminal names in symbol order, then token order, using the symbol name when a
        /// terminal is empty; LexicParser reads this list at token id minus TOKEN_BASE_INDEX. It
        /// needs at least one LexSymbols entry per symbol.
        /// </summary>
        void CreateNameCache()
        {
            TokenNameList = new List<string>();
            for (int i = 0; i < Symbols.Length; i++)
            {
                for (int n = 0; n < LexSymbols[i].TokenInfo.Length; n++)
                {
                    TokenNameList.Add(String.IsNullOrEmpty(LexSymbols[i].TokenInfo[n].Terminal) ? Symbols[i] : LexSymbols[i].TokenInfo[n].Terminal);
                }
            }
        }

        public struct SymbolInfo
        {
            public LexicTokenInfo[] TokenInfo;
            /// <summary>
            /// Read from the file and cleared by LexicParser.ExcludeSymbol; only included symbols
            /// can produce tokens.
            /// </summary>
            public bool Included;
            public bool Referenced;
        }

        public struct LexicTokenInfo
        {
            public int Token;
            public string Terminal;
        }
    }
}
