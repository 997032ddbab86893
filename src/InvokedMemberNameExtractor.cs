/*
 * Finds the name of the member an expression calls. An invocation passes the work to its target,
 * and a member reference gives back its member name. No other node kind is handled here.
 */
using ICSharpCode.NRefactory.CSharp;
using APIUpdater.Framework.Util;

namespace CSharpUpdater
{
	/// <summary>
	/// This class returns the name of the member.
	/// </summary>
	internal class InvokedMemberNameExtractor : DepthFirstAstVisitor<string>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="InvokedMemberNameExtractor"/> class.
		/// </summary>
		public InvokedMemberNameExtractor()
		{
		}

		/// <summary>
		/// Returns the name of the invoked member.
		/// </summary>
		/// <param name="invocationExpression">
		///		Invocation expression.
		/// </param>
		public override string VisitInvocationExpression(InvocationExpression invocationExpression)
		{
			// For a call like obj.Foo(x), the target is the member reference obj.Foo, so the name
			// comes from it and the arguments are never visited.
			return invocationExpression.Target.AcceptVisitor(this);
		}

		/// <summary>
		/// Returns the name of the referenced member.
		/// </summary>
		/// <returns>
		///		Returns the member name.
		/// </returns>
		/// <param name="memberReferenceExpression">
		///		Member reference expression.
		/// </param>
		public override string VisitMemberReferenceExpression(MemberReferenceExpression memberReferenceExpression)
		{
			// Gives only the rightmost name: for a.b.Foo this is Foo, and the target a.b is not
			// visited.
			return memberReferenceExpression.MemberName;
		}
	}
}
