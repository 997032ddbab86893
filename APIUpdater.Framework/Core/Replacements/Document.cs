namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// The text that updates are collected against, with the offset of each line and column in it.
    /// </summary>
    public abstract class Document
    {
        public abstract string Text { get; }

        public abstract int GetOffset(int line, int column);
    }
}
