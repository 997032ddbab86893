using System.Collections.Generic;
using APIUpdater.Framework.Source;

namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// Keeps the collected updates, in the order collected, in the list that UpdatesFor gives. The
    /// visitors name no update id, so that is the list of default(T).
    /// </summary>
    public abstract class UpdateCollectorBase<T> : IUpdateCollector<T>
    {
        public void Insert(SourcePosition position, string text)
        {
            Add(new SourceUpdate(new SourceRange(position, position), false, text, null));
        }

        public void Replace(SourceRange range, string text)
        {
            Add(new SourceUpdate(range, true, text, null));
        }

        public void Remove(SourceRange range)
        {
            Replace(range, string.Empty);
        }

        public SourceUpdate Move(SourceRange range, SourcePosition destination)
        {
            return Add(new SourceUpdate(range, true, null, destination));
        }

        /// <summary>
        /// The document's text with the collected updates applied.
        /// </summary>
        public string ApplyTo(Document document)
        {
            return SourceUpdater.Apply(document, UpdatesFor(default(T)));
        }

        protected abstract IList<SourceUpdate> UpdatesFor(T updateId);

        private SourceUpdate Add(SourceUpdate update)
        {
            UpdatesFor(default(T)).Add(update);
            return update;
        }
    }
}
