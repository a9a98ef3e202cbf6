using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System;

namespace ParserNet
{
    public class SymbolPath
    {
        public SymbolPathElement[] Elements;

        public SymbolPath()
        {
            this.Elements = Array.Empty<SymbolPathElement>();
        }
        public SymbolPath(IEnumerable<SymbolPathElement> elements)
        {
            this.Elements = elements.ToArray();
        }

        /// <summary>
        /// Scores how well two paths agree: 5 for each leading element with the same symbol and
        /// alternative, 3 with the same symbol only, plus 1 for each loop element in other.
        /// Example: two shared elements with matching alternatives and one loop element score 11.
        /// </summary>
        public int GetCorrelation(SymbolPath other)
        {
            int v = 0;
            int n = Math.Min(other.Elements.Length, this.Elements.Length);
            for (int i = 0; i < n; i++)
            {
                if (other.Elements[i].SymbolId != this.Elements[i].SymbolId) break;
                if (other.Elements[i].AltIndex == this.Elements[i].AltIndex) v += 2;
                v += 3;
            }
            for (int i = other.Elements.Length - 1; i >= 0; i--)
            {
                if (other.Elements[i].Loop) v++;
            }
            return v;
        }

        /// <summary>
        /// Returns the string version of the symbol path using current Automa.Symbols table.
        /// </summary>
        public override string ToString()
        {
            if (Automa.Current != null)
            {
                return ToString(Automa.Current.Symbols);
            }
            return base.ToString();
        }
        /// <summary>
        /// Returns the string version of the symbol path using the specified symbols.
        /// </summary>
        /// <param name="symbols">the reference of the symbol texts.</param>
        public string ToString(string[] symbols)
        {
            var builder = new StringBuilder();
            for (int i = 0; i < this.Elements.Length; i++)
            {
                if (i > 0) builder.Append(" / ");
                if (this.Elements[i].Begin) builder.Append("(B)");
                if (this.Elements[i].Recursive) builder.Append("(R @").Append(this.Elements[i].PushState).Append(")");
                if (this.Elements[i].Loop) builder.Append("(L)");
                if (SymbolPath.IsPathElementSymbol(this.Elements[i]))
                {
                    builder.Append(symbols[this.Elements[i].SymbolId]);
                }
                else
                {
                    builder.Append("#GRP#");
                }
                builder.Append("[").Append(this.Elements[i].AltIndex).Append("]");
                if (this.Elements[i].End) builder.Append("(E)");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Returns a section of the current path.
        /// </summary>
        /// <param name="startIndex">the start index of the section</param>
        /// <param name="count">the element count of the section</param>
        public SymbolPath GetSection(int startIndex, int count)
        {
            return new SymbolPath(Elements.Skip(startIndex).Take(count));
        }
        /// <summary>
        /// Returns the tail from the recursive element numbered sectionIndex, counting from the
        /// end. Index 0 is never tested, so with none found the whole path is returned.
        /// </summary>
        public SymbolPath GetLastRecursiveSection(int sectionIndex)
        {
            int si = Elements.Length - 1;
            int sz = 1;

            for (; si > 0; si--)
            {
                if (Elements[si].Recursive)
                {
                    if (sectionIndex-- == 0)
                    {
                        break;
                    }
                }
                sz++;
            }
            return GetSection(si, sz);
        }
        /// <summary>
        /// Splits the path into multi sections base on recursive path elements.
        /// </summary>
        /// <param name="list">destination list of sections</param>
        /// <param name="appendList">specifies does keep the existing elements in the destination list or not</param>
        /// <returns>the count of the result list elements.</returns>
        public int SplitRecursive(List<SymbolPath> list, bool appendList)
        {
            if (!appendList) list.Clear();

            int nc = list.Count;

            list.AddRange(SplitRecursive());
            return list.Count - nc;
        }
        /// <summary>
        /// Cuts the path before each recursive element, so every section but the first begins with
        /// a recursive element. A recursive element at index 0 produces an empty first section.
        /// </summary>
        public IEnumerable<SymbolPath> SplitRecursive()
        {
            int ci = 0;
            int csz = 0;
            for (int curIndex = 0; curIndex <= this.Elements.Length; curIndex++)
            {
                if (curIndex == this.Elements.Length || this.Elements[curIndex].Recursive)
                {
                    yield return this.GetSection(ci, csz);
                    csz = 0;
                    ci = curIndex;
                }
                csz++;
            }
        }
        /// <summary>
        /// Symbol id 255 marks a group element, which has no symbol text and fires no hooks.
        /// </summary>
        public static bool IsPathElementSymbol(SymbolPathElement element)
        {
            return element.SymbolId != 255;
        }
    }
}
