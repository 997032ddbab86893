/*
 * Collects edits to a file as insertions, replacements, removals and moves, given in line and
 * column positions.
 */
namespace APIUpdater.Framework.Core.Replacements
{
    public interface IUpdateCollector<T>
    {
        void Insert(SourcePosition position, string text);

        void Replace(SourceRange range, string text);

        void Remove(SourceRange range);

        SourceUpdate Move(SourceRange range, SourcePosition destination);
    }
}
