namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// The text from Start to End. End is the range's last character, unless the update made of the
    /// range says otherwise (SourceUpdate.InclusiveRange).
    /// </summary>
    public struct SourceRange
    {
        public SourceRange(int startLine, int startColumn, int endLine, int endColumn)
            : this(new SourcePosition(startLine, startColumn), new SourcePosition(endLine, endColumn))
        {
        }

        public SourceRange(SourcePosition start, SourcePosition end)
        {
            Start = start;
            End = end;
        }

        public SourcePosition Start { get; }

        public SourcePosition End { get; }
    }
}
