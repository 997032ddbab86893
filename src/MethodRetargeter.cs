/*
 * Retargets calls so that the receiver object and one configured argument swap places and the
 * method name changes. Assuming the two moves swap the texts, with ArgumentToReplace 1 the call
 * x.M(a, b) would become b.N(a, x). Finding and renaming the member is inherited from the base
 * visitor; this class only supplies the matching config and the swap.
 */
using System.Linq;
using ICSharpCode.NRefactory;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.TypeSystem;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Log;

namespace CSharpUpdater
{
	internal class MethodRetargeter : MemberReferenceReplacerBase<MethodRetargetConfig>
	{
		public MethodRetargeter(CSharpUpdateContext context) : base(context)
		{
		}
		
		protected override void ApplyReplacement(IMember resolved, AstNode nodeToReplace, MethodRetargetConfig replacement)
		{
			// nodeToReplace is the member name token, so its grandparent is the call only when the
			// member access is the callee; anything else is logged and left unchanged.
			var invocation = nodeToReplace.Parent.Parent as InvocationExpression;
			if (invocation == null) {
				LoggingService.LogInvalidExpressionInMethodRetargeting (context.Listener, nodeToReplace.Parent.ToString (), nodeToReplace.SourceCodeInformation (Resolver.UnresolvedFile), replacement.ToString ());
				return;
			}
			
			MemberReferenceExpression mre = (MemberReferenceExpression)invocation.Target;
			// ArgumentToReplace is a zero-based index; ElementAt throws if the call has fewer
			// arguments.
			Expression argumentReplacedByTargetObject = invocation.Arguments.ElementAt (replacement.ArgumentToReplace);
			// Both moves are queued before the rename, and each one uses positions from the
			// unedited source.
			UpdateCollector.Move (mre.Target.AsSourceRange (), argumentReplacedByTargetObject.StartLocation.AsSourcePosition ());
			UpdateCollector.Move (argumentReplacedByTargetObject.AsSourceRange (), mre.Target.StartLocation.AsSourcePosition ());
			UpdateCollector.Replace (nodeToReplace.AsSourceRange (), replacement.Target.MemberName);
		}

		protected override MethodRetargetConfig ConfigFor(MemberReferenceSpec memberReference)
		{
			// SingleOrDefault throws if more than one retarget config matches the member.
			return Configuration.MethodRetargets.SingleOrDefault(candidate => candidate.Source.Matches(memberReference));
		}
	}
}
