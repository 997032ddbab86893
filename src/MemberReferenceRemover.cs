/*
 * Finds member references whose resolved member matches a configured removal entry and rewrites
 * the call around them. If the call has arguments, each argument becomes a local variable
 * declaration, and braces are added around the statement unless it already sits in a block. A
 * MemberReferenceRemoverVisitor then walks the reference's target to cut the call itself. All
 * changes are recorded as text edits in the shared update collector.
 */
using System.Linq;
using APIUpdater.Framework.Configuration;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.TypeSystem;
using APIUpdater.Framework.Util;

namespace CSharpUpdater
{
	/// <summary>
	/// This class takes care of removal of any method invocation within the section to update.
	/// </summary>
	internal class MemberReferenceRemover : ReplacingAstVisitor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MemberReferenceRemover"/> class.
		/// </summary>
		/// <param name="context">
		///		Context.
		/// </param>
		public MemberReferenceRemover(CSharpUpdateContext context) : base(context)
		{
		}

		/// <summary>
		/// List all possible member references that need to be removed
		/// and remove them appropriately.
		/// </summary>
		/// <param name="memberReferenceExpression">
		///		Member ReferenceExpression.
		/// </param>
		public override void VisitMemberReferenceExpression(MemberReferenceExpression memberReferenceExpression)
		{
			// Children are visited first, so nested references in the target or the arguments are
			// handled before this one.
			base.VisitMemberReferenceExpression(memberReferenceExpression);
			ReplaceIfRequired(ResolveMethod(memberReferenceExpression), memberReferenceExpression);
		}

		/// <summary>
		/// Replaces the member reference expression with the invocation argument.
		/// </summary>
		/// <param name="member">
		///		Member.
		/// </param>
		/// <param name="mre">
		///		Mre.
		/// </param>
		private void ReplaceIfRequired(IMember member, MemberReferenceExpression mre)
		{
			if (member == null) return;

			var other = member.AsMemberReferenceSpec();
			// SingleOrDefault throws if more than one removal entry matches the same member.
			var removal = Configuration.MemberReferencesToRemove.SingleOrDefault(
				candidate => candidate.Source.Matches (other));

			if (removal == null)
				return;

			// Argument declarations are recorded first, then the target visitor records the
			// removal of the call text.
			ExpandArgumentsAsNeeded(member, mre);

			mre.Target.AcceptVisitor(new MemberReferenceRemoverVisitor(mre, UpdateCollector));
		}

		/// <summary>
		/// Expands the arguments as needed.
		/// </summary>
		/// <param name="member">
		///		Member method being removed.
		/// </param>
		/// <param name="mre">
		///		Mre.
		/// </param>
		private void ExpandArgumentsAsNeeded(IMember member, MemberReferenceExpression mre)
		{
			var invocation = mre.Parent as InvocationExpression;
			if (invocation == null || invocation.Arguments.Count == 0) 
				return;

			WrapStatementsInBlockIfNeeded(mre);
			AddArgumentsTo(invocation.Arguments, member.Name);
		}

		private void WrapStatementsInBlockIfNeeded(MemberReferenceExpression mre)
		{
			// The invocation's grandparent is taken as its statement; if that statement is inside
			// a block, the added declarations can sit there without braces.
			if (mre.Parent.Parent.Parent is BlockStatement) return;

			// Outside a block, as in if (c) obj.Foo(a);, braces are added so the several
			// declarations form one compound statement; the cast throws if the invocation is not a
			// whole expression statement.
			var expressionStatement = (ExpressionStatement)mre.Parent.Parent;
			UpdateCollector.Insert(expressionStatement.StartLocation.AsSourcePosition(), "{");
			UpdateCollector.Insert(expressionStatement.EndLocation.AsSourcePosition(), "}");
		}

		private void AddArgumentsTo(System.Collections.Generic.IEnumerable<Expression> arguments, string name)
		{
			foreach (var argument in arguments)
			{
				// Each name is built from the removed member's name and the argument's line and
				// column, so arguments at different positions get different names.
				var varName = UniqueNameProvider.Instance.MakeName(name, argument.StartLocation.Line, argument.StartLocation.Column);
				if (argument.PrevSibling is CSharpTokenNode)
				{
					var previousToken = (CSharpTokenNode)argument.PrevSibling;

					// For Foo(a, b), the comma before b becomes "; var name = ", which ends the
					// declaration for a and starts the one for b.
					if (previousToken.Role == Roles.Comma || previousToken.Role == Roles.RPar)
					{
						UpdateCollector.Replace(previousToken.AsSourceRange(), "; var " + varName + " = ");
						continue;
					}
				} 

				// The first argument follows the opening parenthesis, so its declaration is
				// inserted in front of it.
				UpdateCollector.Insert(argument.StartLocation.AsSourcePosition(), "var " + varName + " = ");
			}
			// Removes the token after the last argument, normally the closing parenthesis, so the
			// last declaration ends with the statement's own semicolon.
			UpdateCollector.Remove(arguments.Last().NextSibling.AsSourceRange());
		}
	}
}
