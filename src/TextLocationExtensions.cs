/*
 * Maps NRefactory locations and node spans to the updater's SourcePosition and SourceRange.
 */
using APIUpdater.Framework.Core.Replacements;
using ICSharpCode.NRefactory;
using ICSharpCode.NRefactory.CSharp;

namespace CSharpUpdater
{
    internal static class TextLocationExtensions
    {
        internal static SourcePosition AsSourcePosition(this TextLocation location)
        {
            return new SourcePosition(location.Line, location.Column);
        }

        internal static SourceRange AsSourceRange(this AstNode self)
        {
            // One is subtracted from the end column, so a node whose end location is column 10
            // gives a range ending at column 9.
            return new SourceRange(self.StartLocation.Line, self.StartLocation.Column, self.EndLocation.Line, self.EndLocation.Column - 1);
        }

        internal static SourceRange AsSourceRangeEndingAt(this TextLocation start, TextLocation end)
        {
            // Applies the same minus-one adjustment to the end column as AsSourceRange.
            return new SourceRange(start.Line, start.Column, end.Line, end.Column - 1);
        }
    }
}
