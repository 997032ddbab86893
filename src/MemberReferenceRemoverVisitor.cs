/*
 * Visits the target of a member reference that is being removed and deletes the member access from
 * the source text. If the target is a plain identifier, the text from the reference's start up to
 * a point in the call is deleted. If the target is a constructor call or another invocation, the
 * member name and call are cut away, and the target's value is kept in a new local variable. All
 * edits go to the collector the caller passes in.
 */
using System.Linq;
using APIUpdater.Framework.Core.Replacements;
using ICSharpCode.NRefactory;
using ICSharpCode.NRefactory.CSharp;
using APIUpdater.Framework.Configuration;

namespace CSharpUpdater
{
    /// <summary>
	/// Handles the removal of any method invocation and replacement of member reference expressions
	/// by the invocation expressions.
	/// </summary>
	internal class MemberReferenceRemoverVisitor : DepthFirstAstVisitor
	{
		/// <summary>
		/// Target.
		/// </summary>
		private readonly MemberReferenceExpression toBeRemoved;

		/// <summary>
		/// Update Collector for the code changes.
		/// </summary>
		private readonly IUpdateCollector<object> updateCollector;

		/// <summary>
		/// Initializes a new instance of the <see cref="MemberReferenceRemoverVisitor"/> class.
		/// </summary>
		/// <param name="toBeRemoved">
		///		Unit to be removed.
		/// </param>
		/// <param name="updateCollector">
		///		Update Collector.
		/// </param>
		public MemberReferenceRemoverVisitor(MemberReferenceExpression toBeRemoved, IUpdateCollector<object> updateCollector)		{
			this.toBeRemoved = toBeRemoved;
			this.updateCollector = updateCollector;
		}

		/// <summary>
		/// Removes the Identifier expressions of method being removed recursively.
		/// </summary>
		/// <param name="identifierExpression">
		///		Identifier expression.
		/// </param>
		public override void VisitIdentifierExpression(IdentifierExpression identifierExpression)
		{
			// The reference's parent must be an invocation; the cast in the helper throws
			// otherwise.
			var end = InvocationExpressionEndLocationFor(toBeRemoved.Parent);

			// The range starts at the start of the whole reference, so the identifier target is
			// dropped together with the member name.
			updateCollector.Remove(new SourceRange(toBeRemoved.StartLocation.AsSourcePosition(), end.AsSourcePosition()));
		}

		/// <summary>
		/// Replaces the object creation expression.
		/// </summary>
		/// <param name="objectCreateExpression">
		///		Object create expression.
		/// </param>
		public override void VisitObjectCreateExpression(ObjectCreateExpression objectCreateExpression)
		{
			RemoveAndAssignTargetExpression(objectCreateExpression);
		}

		/// <summary>
		/// Replaces the invocation expression.
		/// </summary>
		/// <param name="invocationExpression">
		///		Invocation expression.
		/// </param>
		public override void VisitInvocationExpression(InvocationExpression invocationExpression)
		{
			RemoveAndAssignTargetExpression(invocationExpression);
		}

		/// <summary>
		/// Removes the block and adds local variables.
		/// </summary>
		/// <param name="rhs">
		///		RHS.
		/// </param>
		private void RemoveAndAssignTargetExpression(AstNode rhs)
		{
			// The range starts one column before the member name, which is where the dot sits when
			// target.Member is written without spaces.
			var oldStart = toBeRemoved.MemberNameToken.StartLocation;
			bool parentInvocationHasParams;
			var end = InvocationExpressionEndLocationFor (toBeRemoved.Parent, out parentInvocationHasParams);

			// chances are that these sit behind end-of-line comments. Let's stay on the same line.
			var semicolon = !parentInvocationHasParams ? string.Empty : "; ";

			// With arguments, the cut text becomes "; " so that the target's declaration ends
			// before the argument declarations added by MemberReferenceRemover; without arguments
			// nothing is inserted.
			updateCollector.Replace(
				new SourceRange(oldStart.Line, oldStart.Column - 1, end.Line, end.Column),
				semicolon 
			);

			// The name is built from the removed member and its position, in the same way as the
			// argument variables.
			var varName = UniqueNameProvider.Instance.MakeName(toBeRemoved.MemberName, toBeRemoved.StartLocation.Line, toBeRemoved.StartLocation.Column);

			// The prefix turns new Bar().Foo(x) into a declaration that holds the Bar instance, so
			// the object is still created.
			updateCollector.Insert(rhs.StartLocation.AsSourcePosition(), "var " + varName + " = ");
		}

		/// <summary>
		/// Gets the invocation expression end location for the AST.
		/// </summary>
		/// <returns>
		///		The invocation expression end location.
		/// </returns>
		/// <param name="node">
		///		The AST node.
		/// </param>
		private TextLocation InvocationExpressionEndLocationFor(AstNode node)
		{
			bool parentInvocationHasParams;
			return InvocationExpressionEndLocationFor(node, out parentInvocationHasParams);
		}
		
		private TextLocation InvocationExpressionEndLocationFor(AstNode node, out bool parentInvocationHasParams)
		{
			// Throws if the removed reference is not the target of a call.
			var invocation = (InvocationExpression)node;

			// With arguments the end is the start of the token right after the reference, the
			// opening parenthesis.
			if (invocation.Arguments.Any()) // target(params);
			{
				parentInvocationHasParams = true;
				return toBeRemoved.NextSibling.StartLocation;
			}

			parentInvocationHasParams = false;
			// Without arguments the end is one token further, the start of the closing
			// parenthesis.
			return toBeRemoved.NextSibling.NextSibling.StartLocation;
		}
	}
}
