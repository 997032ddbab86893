using System.Collections.Generic;
using System.Linq;
using System.Text;
using APIUpdater.Framework.Core.Replacements;

namespace APIUpdater.Framework.Source
{
    /// <summary>
    /// Applies updates, all collected against a document's original text, in one pass:
    /// - a Replace or Remove changes its range, and drops the inserts inside it;
    /// - the inserts at one position come out in the order collected, and so does the text that a
    ///   Move brings there;
    /// - a Move takes its range's text, with the updates inside it, to its destination. An insert at
    ///   the range's start or just after its end goes with it only when collected after it.
    /// </summary>
    public static class SourceUpdater
    {
        public static string Apply(Document document, IList<SourceUpdate> updates)
        {
            var source = document.Text;
            var edits = updates.Select((update, order) => new Edit(document, update, order)).ToList();
            foreach (var edit in edits)
            {
                edit.Owner = Innermost(edits.Where(move => move.Carries(edit)));
                edit.DestinationOwner = Innermost(edits.Where(move => move != edit && move.Surrounds(edit.Destination)));
            }

            var points = edits.Where(e => e.IsMove || e.Start == e.End).ToLookup(e => e.IsMove ? (e.DestinationOwner, e.Destination) : (e.Owner, e.Start));
            var spans = edits.Where(e => e.Start < e.End).ToLookup(e => (e.Owner, e.Start));
            var text = new StringBuilder();

            // Writes the text from 'from' to 'to' with the updates that 'owner' (a Move, or null for
            // the document) carries; a moved range is skipped where it stands and written where it goes.
            void Render(Edit owner, int from, int to)
            {
                for (var position = from; ; )
                {
                    foreach (var point in points[(owner, position)])
                    {
                        if (point.IsMove)
                            Render(point, point.Start, point.End);
                        else
                            text.Append(point.Text);
                    }
                    if (position >= to)
                        return;
                    var span = spans[(owner, position)].FirstOrDefault();
                    if (span == null)
                    {
                        text.Append(source[position++]);
                        continue;
                    }
                    text.Append(span.Text);
                    position = span.End;
                }
            }

            Render(null, 0, source.Length);
            return text.ToString();
        }

        private static Edit Innermost(IEnumerable<Edit> moves)
        {
            return moves.OrderBy(move => move.End - move.Start).FirstOrDefault();
        }

        private class Edit
        {
            public Edit(Document document, SourceUpdate update, int order)
            {
                Order = order;
                Text = update.Text;
                Start = document.GetOffset(update.Range.Start.Line, update.Range.Start.Column);
                End = document.GetOffset(update.Range.End.Line, update.Range.End.Column) + (update.InclusiveRange ? 1 : 0);
                IsMove = update.Destination.HasValue;
                Destination = IsMove ? document.GetOffset(update.Destination.Value.Line, update.Destination.Value.Column) : -1;
            }

            public int Order { get; }
            public string Text { get; }
            public int Start { get; }
            public int End { get; }
            public bool IsMove { get; }
            public int Destination { get; }
            public Edit Owner { get; set; }
            public Edit DestinationOwner { get; set; }

            public bool Surrounds(int position)
            {
                return IsMove && Start < position && position < End;
            }

            public bool Carries(Edit other)
            {
                return IsMove && other != this && Start <= other.Start && other.End <= End
                    && (other.Start < other.End || Surrounds(other.Start) || other.Order > Order);
            }
        }
    }
}
