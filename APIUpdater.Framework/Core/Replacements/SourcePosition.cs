/*
 * A line and column in the text, shown as "line,column"; Document.GetOffset turns it into an
 * offset.
 */
namespace APIUpdater.Framework.Core.Replacements
{
    public struct SourcePosition
    {
        public SourcePosition(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; }

        public int Column { get; }

        public override string ToString()
        {
            return Line + "," + Column;
        }
    }
}
