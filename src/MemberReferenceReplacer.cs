/*
 * Rewrites references to members that the configuration lists as moved. It gives the base class
 * the matching replacement entry, then replaces the reference's source text with the new declaring
 * type and member name. The type is qualified as the file's usings require.
 */
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core.Replacements;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.TypeSystem;
using ICSharpCode.NRefactory.TypeSystem.Implementation;
using APIUpdater.Framework.Util;

namespace CSharpUpdater
{
	internal class MemberReferenceReplacer : MemberReferenceReplacerBase<MemberReferenceReplacementConfig>
	{
		public MemberReferenceReplacer(CSharpUpdateContext context) : base(context)
		{
		}

		protected override MemberReferenceReplacementConfig ConfigFor(MemberReferenceSpec memberReference)
		{
			return Configuration.MemberReferencesToReplace.FindMatch (memberReference);
		}

		protected override void ApplyReplacement(IMember resolved, AstNode nodeToReplace, MemberReferenceReplacementConfig replacement)
		{
			SourceRange replacementRange = ReplacementRangeFor(resolved, nodeToReplace, replacement);
			var replacementText = ReplacementFullyQualifiedNameFor(resolved, replacement);

			UpdateCollector.Replace(replacementRange, replacementText);
		}

		private static SourceRange ReplacementRangeFor(IMember resolved, AstNode nodeToReplace, MemberReferenceReplacementConfig replacement)
		{
			// When a method maps to a target that is not a method, the range of the node's
			// grandparent is replaced, which for a call also covers the argument list.
			if (resolved.EntityType == EntityType.Method && !replacement.Target.IsMethod)
				return nodeToReplace.Parent.Parent.AsSourceRange();
			
			// The range always starts at the parent; for specialized members, such as members of a
			// constructed generic type, it ends at the node itself, and otherwise at the parent's
			// end.
			var endLocation = resolved is SpecializedMember
				? nodeToReplace.EndLocation
				: nodeToReplace.Parent.EndLocation;

			return nodeToReplace.Parent.StartLocation.AsSourceRangeEndingAt(endLocation);
		}

		private string ReplacementFullyQualifiedNameFor(IMember resolved, MemberReferenceReplacementConfig replacement)
		{
			// NonWildcardOrDefault is given the resolved member's name as a fallback for the
			// target member name.
			var memberName = replacement.Target.MemberName.NonWildcardOrDefault(resolved.Name);

			// The result has the form Type.Member, with Type qualified against the usings and the
			// resolver.
			return string.Concat(
				replacement.Target.DeclaringType.EntityName.QualifyAsRequired(
					replacement.Target.DeclaringType.Namespace, this.Usings, Resolver),
				'.',
				memberName);
		}
	}
}
