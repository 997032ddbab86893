/*
 * Removes the configured arguments from calls to methods whose signature changes. For each call
 * whose resolved method has a config, every listed argument is either deleted with its separator,
 * when it is a constant, local or field, or moved into a "var name = ...;" declaration before the
 * enclosing statement so that its evaluation is kept. A statement that is not inside a block or
 * switch section is first wrapped in braces so the declaration and the call share a scope. A
 * method used as a delegate rather than called is only logged. RemovingAllArgsStartingAt and
 * Invocation hold data for the call being processed and are read by the separator helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.NRefactory;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;
using APIUpdater.Framework;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core.Replacements;
using APIUpdater.Framework.Log;
using APIUpdater.Framework.Source;
using APIUpdater.Framework.Util;

namespace CSharpUpdater
{
	internal class MethodSignatureChanger : ReplacingAstVisitor
	{
		public MethodSignatureChanger (CSharpUpdateContext context)
			: base (context)
		{
		}
		
		/// <summary>
		/// Set by ProcessInvocation for each processed call; HasNoSeparatorLeftToRemove compares it
		/// with the argument index.
		/// </summary>
		public int RemovingAllArgsStartingAt {
			get;
			private set;
		}

		public InvocationExpression Invocation {
			get;
			set;
		}

		public override void VisitInvocationExpression (InvocationExpression invocationExpression)
		{
			// Children are visited first, so calls nested inside the arguments are handled before
			// the outer call.
			base.VisitInvocationExpression (invocationExpression);
			
			IMember resolvedMember;
			MethodSignatureChangeConfig signatureChange = ConfiguredUpdateFor (invocationExpression.Target, out resolvedMember);
			if (signatureChange == null)
				return;

			// resolvedMember is always set when a config is found, since ConfiguredUpdateFor
			// returns null for an unresolved method.
			ProcessInvocation (invocationExpression, resolvedMember.Name, signatureChange.Removals);
		}

		public override void VisitMemberReferenceExpression (MemberReferenceExpression memberReferenceExpression)
		{
			base.VisitMemberReferenceExpression (memberReferenceExpression);
			// ignore method invocations targets, that are handled by #VisitInvocationExpression
			if (memberReferenceExpression.Parent is InvocationExpression)
				return;

			IMember resolvedMember;
			MethodSignatureChangeConfig signatureChange = ConfiguredUpdateFor (memberReferenceExpression, out resolvedMember);
			if (signatureChange == null)
				return;
			context.Listener.Log (LogLevel.Info, 
				"{0} ({1}, {2}): delegates to method '{3}' cannot be automatically updated (signature change). Please, fix this manually.",
				Resolver.UnresolvedFile.FileName, memberReferenceExpression.StartLocation.Line, memberReferenceExpression.StartLocation.Column, resolvedMember);
		}

		MethodSignatureChangeConfig ConfiguredUpdateFor (Expression expression, out IMember resolvedMethod)
		{
			resolvedMethod = MethodReferenceResolver.Resolve (expression, context);
			if (resolvedMethod == null)
				return null;
			var candidate = resolvedMethod.AsMemberReferenceSpec ();

			return Configuration.MethodSignatureChanges.SingleOrDefault (signatureChange => signatureChange.Source.Matches (candidate));
		}
		
		void ProcessInvocation(InvocationExpression invocation, string methodName, IEnumerable<int> removals)
		{
			RemovingAllArgsStartingAt = invocation.Arguments.Count.StartIndexForSequentialArgumentsRemoval (removals);
			Invocation = invocation;
			// The braces are queued before the removals, so a hoisted declaration lands inside the
			// new block.
			WrapStatementsInBlockIfNeeded (invocation.Target);
			// The first ancestor found in this order of statement kinds is used, not necessarily
			// the nearest one.
			var stmt = invocation.GetParent<ExpressionStatement>() as Statement ??
				invocation.GetParent<ReturnStatement>() ??
				invocation.GetParent<IfElseStatement>() ??
				invocation.GetParent<YieldReturnStatement>() ??
				invocation.GetParent<ForeachStatement>() ??
				(Statement)invocation.GetParent<SwitchStatement>() ??
				invocation.GetParent<VariableDeclarationStatement>();
			if (stmt == null) {
				context.Listener.Log (LogLevel.Info,
					"{0} ({1}, {2}): call to method '{3}' outside of a statement cannot be automatically updated (signature change). Please, fix this manually.",
					Resolver.UnresolvedFile.FileName, invocation.StartLocation.Line, invocation.StartLocation.Column, methodName);
				return;
			}

			// Every hoisted argument is inserted at the start of the enclosing statement.
			SourcePosition insertLocation = stmt.StartLocation.AsSourcePosition();
			// The count is read once; edits are queued on the source and the tree keeps its
			// original arguments.
			int argumentCount = invocation.Arguments.Count;
			foreach (int index in removals) {
				var argument = invocation.Arguments.ElementAt(index);
				RemoveArgument(insertLocation, argument, argumentCount, index, methodName);
			}
		}
		
		void WrapStatementsInBlockIfNeeded (AstNode target)
		{
			var stmt = target;
			// Climbs from the callee to the nearest statement of one of these kinds.
			while (stmt != null && !(stmt is ExpressionStatement ||
					stmt is VariableDeclarationStatement ||
					stmt is IfElseStatement ||
					stmt is ReturnStatement ||
					stmt is ForeachStatement ||
					stmt is SwitchStatement ||
					stmt is YieldReturnStatement))
				stmt = stmt.Parent;
			
			// Statements already in a block or a switch section need no braces.
			if (stmt == null || stmt.Parent is BlockStatement || stmt.Parent is SwitchSection)
				return;

			// For example, "if (c) F(G());" becomes "if (c) { F(G()); }", the opening brace going
			// after the preceding sibling.
			UpdateCollector.Insert (stmt.PrevSibling.EndLocation.AsSourcePosition (), " {");
			UpdateCollector.Insert (stmt.EndLocation.AsSourcePosition (), " }");
		}

		void RemoveArgument (SourcePosition insertLocation, Expression argument, int argumentCount, int index, string name)
		{
			if (IsSideEffectFree(argument)) {
				RemoveSideEffectFreeArgument(argument, index, argumentCount);
				return;
			}
			RemoveArgumentKeepingPossibleSideEffects (argument, argumentCount, index, name, insertLocation);
		}

		void RemoveSideEffectFreeArgument(Expression argument, int index, int argumentCount)
		{
			// For a later argument the range starts at the preceding sibling, so the separator
			// before it is removed too.
			SourcePosition start = index != 0 ?
				argument.PrevSibling.StartLocation.AsSourcePosition () :
				argument.StartLocation.AsSourcePosition ();
			SourcePosition end = index != 0 || index == argumentCount - 1 ?
				argument.AsSourceRange().End :
				argument.NextNonTokenSibling().EndLocation.AsSourcePosition ();
			UpdateCollector.Remove (new SourceRange (start, end));
		}

		void RemoveArgumentKeepingPossibleSideEffects (Expression argument, int argumentCount, int index, string name, SourcePosition position)
		{
			// The variable name is built from the method name and the argument's line and column.
			var varName = UniqueNameProvider.Instance.MakeName (name, argument.StartLocation.Line, argument.StartLocation.Column);
			SourceRange range = new SourceRange (argument.StartLocation.AsSourcePosition (), new SourcePosition (argument.EndLocation.Line, argument.EndLocation.Column));
			var update = UpdateCollector.Move (range, position);
			update.InclusiveRange = false;
			// Together with the move, "F(G(), 1);" with index 0 removed gives "var name = G();
			// F(1);".
			UpdateCollector.Insert (argument.StartLocation.AsSourcePosition (), String.Format ("var {0} = ", varName));
			UpdateCollector.Insert (argument.EndLocation.AsSourcePosition (), "; ");
			RemoveArgumentSeparator (argument, argumentCount, index);
		}

		void RemoveArgumentSeparator (Expression argument, int argumentCount, int index)
		{
			if (HasNoSeparatorLeftToRemove (argumentCount, index))
				return;
			var extraRange = ExtraSourceCodeRangeToCleanup (argument, argumentCount, index);
			UpdateCollector.Remove (extraRange);
		}

		bool HasNoSeparatorLeftToRemove (int argumentCount, int index)
		{
			// Nothing is left to remove when the argument is the only one, or when it is the first
			// argument and all arguments from index 0 onward are being removed.
			return argumentCount == 1 || (index == RemovingAllArgsStartingAt && index == 0);
		}

		SourceRange ExtraSourceCodeRangeToCleanup(Expression argument, int argumentCount, int index)
		{
			// For a later argument, removes the text from the end of the previous argument up to
			// one column before this one, which holds the separator.
			if (index > 0) {
				return RangeFromPreviousParameterTo(argument, index);
			}
			else
			{
				// For the first argument, removes from the token after it up to one column before
				// the next argument.
				var end = index + 1 >= argumentCount ? argument.NextNonTokenSibling().EndLocation : this.Invocation.Arguments.ElementAt(index + 1).StartLocation;
				SourcePosition endPos = new SourcePosition(end.Line, end.Column - 1);
				return new SourceRange(argument.NextSibling.StartLocation.AsSourcePosition(), endPos);
			}
		}

		SourceRange RangeFromPreviousParameterTo(Expression argument, int index)
		{
			var start = this.Invocation.Arguments.ElementAt(index - 1).EndLocation.AsSourcePosition();
			var endLocation = argument.StartLocation;
			var end = new SourcePosition(endLocation.Line, endLocation.Column - 1);

			return new SourceRange(start, end);
		}

		bool IsSideEffectFree (Expression argument)
		{
			// Only constants, locals and fields count as side-effect free; calls, properties and
			// any other expression are hoisted so that they are still evaluated.
			var resolveResult = Resolver.Resolve (argument);
			var memberResult = resolveResult as MemberResolveResult;
			if (memberResult != null)
				return memberResult.Member.MemberDefinition.EntityType == EntityType.Field;
			return resolveResult is ConstantResolveResult || resolveResult is LocalResolveResult;
		}
	}
}
