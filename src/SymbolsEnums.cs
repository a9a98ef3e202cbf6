namespace ParserNet
{
    /// <summary>
    /// Selects whether a symbol's node itself, its descendants, both, or neither are kept in the
    /// tree.
    /// </summary>
    public enum IncludeSymbolMode
    {
        DescendantAndSelf,
        Self,
        Descendant,
        SelfMoreOneChild,
        None
    }

    /// <summary>
    /// One step of a grammar path: a symbol and its alternative, flagged where the symbol begins or
    /// ends, loops, or recurses.
    /// </summary>
    public struct SymbolPathElement
    {
        /// <summary>
        /// the state which is pushed into the state stack when the element is recursive.
        /// </summary>
        public int PushState;
        /// <summary>
        /// The value 255 marks a group rather than a symbol.
        /// </summary>
        public int SymbolId;
        public int AltIndex;

        /// <summary>
        /// Specifies the element represents the begin of a symbol.
        /// </summary>
        public bool Begin;
        /// <summary>
        /// Specifies the element represents the end of a symbol.
        /// </summary>
        public bool End;
        /// <summary>
        /// Specifies the element is a loop element. 
        /// </summary>
        public bool Loop;
        /// <summary>
        /// Specifies the element is a recursive element. 
        /// </summary>
        public bool Recursive;
    }
}
