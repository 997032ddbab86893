/*
 * Adapts an NRefactory read-only document to the framework's Document type by passing text and
 * line/column offset lookups straight to the wrapped document.
 */
namespace CSharpUpdater
{
	using APIUpdater.Framework.Core.Replacements;
	using ICSharpCode.NRefactory.Editor;

	public class CSharpDocument : Document
	{
		private readonly ReadOnlyDocument document;

		public CSharpDocument(ReadOnlyDocument document)
		{
			this.document = document;
		}

		public override string Text
		{
			get { return this.document.Text; }
		}

		public override int GetOffset(int line, int column)
		{
			return this.document.GetOffset(line, column);
		}
	}
}
