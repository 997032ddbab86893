namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// One collected edit: the text of Range becomes Text (empty for a Remove; an Insert has an empty
    /// range), or, for a Move, goes to Destination.
    /// </summary>
    public class SourceUpdate
    {
        public SourceUpdate(SourceRange range, bool inclusiveRange, string text, SourcePosition? destination)
        {
            Range = range;
            InclusiveRange = inclusiveRange;
            Text = text;
            Destination = destination;
        }

        public SourceRange Range { get; }

        public string Text { get; }

        public SourcePosition? Destination { get; }

        /// <summary>
        /// True when Range.End is the range's last character, false when it is the position after it.
        /// </summary>
        public bool InclusiveRange { get; set; }
    }
}
