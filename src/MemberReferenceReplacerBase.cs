/*
 * Walks the C# syntax tree and rewrites references to members that have a configured replacement.
 * Each visit handles its children first, then resolves the identifier, member access or named
 * expression to a member and asks the subclass's ConfigFor for a replacement config; if there is
 * none, the code is left alone. When the change only needs a new name, the name token's text is
 * replaced directly; otherwise the subclass's ApplyReplacement does the rewrite. A named
 * expression in an initializer whose new name would clash with a sibling is commented out instead
 * of renamed. All edits are queued on UpdateCollector as source-range operations; the syntax tree
 * is not changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.NRefactory;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.Resolver;
using ICSharpCode.NRefactory.TypeSystem;
using APIUpdater.Framework;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core.Replacements;
using APIUpdater.Framework.Source;
using APIUpdater.Framework.Util;
using APIUpdater.Framework.Log;

namespace CSharpUpdater
{
	internal abstract class MemberReferenceReplacerBase<T> : ReplacingAstVisitor
		where T : MemberReferenceReplacementConfig
	{
		protected MemberReferenceReplacerBase(CSharpUpdateContext context) : base(context)
		{
		}
		
		public override void VisitIdentifierExpression (IdentifierExpression identifierExpression)
		{
			base.VisitIdentifierExpression (identifierExpression);
			ReplaceIfRequired (ResolveMember (identifierExpression), identifierExpression);
		}
		
		public override void VisitMemberReferenceExpression (MemberReferenceExpression memberReferenceExpression)
		{
			base.VisitMemberReferenceExpression (memberReferenceExpression);
			// Only the member name token is passed on, so a simple rename leaves the target
			// expression before the dot as it is.
			ReplaceIfRequired (ResolveMethod (memberReferenceExpression), memberReferenceExpression.MemberNameToken);
		}
		
		public override void VisitNamedExpression(NamedExpression namedExpression)
		{
			base.VisitNamedExpression(namedExpression);
			ReplaceIfRequired(ResolveMember(namedExpression), namedExpression.NameToken, namedExpression);
		}
		
		/// <summary>
		/// namedExpression is non-null only when called from VisitNamedExpression; the name-clash
		/// check runs only in that case.
		/// </summary>
		private void ReplaceIfRequired (IMember resolvedMember, AstNode nodeToReplace, NamedExpression namedExpression = null)
		{
			if (resolvedMember == null)
				return;
			MemberReferenceSpec memberRef = resolvedMember.AsMemberReferenceSpec ();
			T replacement = ConfigFor (memberRef);
			if (replacement == null)
				return;

			// A true result ends processing even when the expression was commented out rather than
			// renamed, so ApplyReplacement never runs for it.
			if (ApplySimpleNameReplacement(nodeToReplace, resolvedMember, namedExpression, replacement))

				return;
			ApplyReplacement (resolvedMember, nodeToReplace, replacement);
		}

		protected bool ApplySimpleNameReplacement (AstNode nodeToReplace, IMember member, NamedExpression namedExpression, T replacement)
		{
			if (!IsSimpleNameReplacement (member, replacement))
				return false;

			// If a sibling in the same initializer already uses the target name, the expression is
			// commented out and no rename is queued.
			if (!CommentedOutClashingNamedExpression (namedExpression, replacement.Target.MemberName))
				UpdateCollector.Replace (
					nodeToReplace.AsSourceRange(), 
					ReplacementFor(member, replacement));
			return true;
		}

		private bool IsSimpleNameReplacement (IMember member, T replacement)
		{
			// A rename is enough when the config says so, when the target is an extension method,
			// or when the member's declaring type is the target's declaring type or a subtype of
			// it.
			if (replacement.IsSimpleNameReplacement () || IsReplacementWithExtensionMethod(replacement) || member.DeclaringType.IsSameOrSubTypeOf (replacement.Target.DeclaringType))
				return true;

			// Otherwise the target's declaring type must be the target of a configured type
			// replacement; SingleOrDefault throws if more than one type replacement matches.
			var referencedType = Configuration.TypesToReplace.SingleOrDefault (tr => replacement.Target.DeclaringType.Matches (tr.Target));
			return referencedType != null && replacement.Target.DeclaringType.Matches (referencedType.Target);
		}

		protected bool IsReplacementWithExtensionMethod(MemberReferenceReplacementConfig replacement)
		{
			var targetMethod = ResolveMethod(replacement.Target);
			return targetMethod != null && targetMethod.IsExtensionMethod;
		}

		
		private static string ReplacementFor (IMember original, T replacement)
		{
			// A property replaced by a method gets call parentheses, so property Count retargeted
			// to method GetCount is written as GetCount().
			string suffix = original.EntityType == EntityType.Property && replacement.Target.IsMethod ? "()" : String.Empty;
			// A wildcard name in the target spec keeps the original member name and only adds the
			// suffix.
			string name = replacement.Target.IsWildcard (MemberReferenceSpec.ReferenceSubcomponent.Name) ? original.Name : replacement.Target.MemberName;
			return name + suffix;
		}

		IMethod ResolveMethod (MemberReferenceSpec methodSpec)
		{
			if (!methodSpec.IsMethod)
				return null;

			// Looks up the declaring type by full name in the compilation, falling back to
			// resolving its reflection name when the lookup gives an unknown type.
			var type = Resolver.Compilation.FindType(new FullTypeName (methodSpec.DeclaringType.FullyQualifiedName));

			if (type.Kind == TypeKind.Unknown)
				type = TryToResolveTypeThroughReflection (methodSpec.DeclaringType);
			// Returns the one method whose name and parameter types match the spec;
			// SingleOrDefault throws if several overloads match.
			if (type != null)
				return type.GetMethods (candidate => SignatureMatches (candidate, methodSpec)).SingleOrDefault ();

			context.Listener.Log (LogLevel.Info, "Fail to resolve target of replacement ({0}) because type {1} could not be resolved.", methodSpec, methodSpec.DeclaringType);
			return null;
		}

		IType TryToResolveTypeThroughReflection (TypeReferenceSpec typeSpec)
		{
			var itype = ReflectionHelper.ParseReflectionName (typeSpec.ReflectionFullName());
			return itype.Resolve (Resolver.TypeResolveContext);
		}

		/// <summary>
		/// A candidate matches when its name and parameter count match and every parameter type,
		/// resolved in the current context, matches the spec's type at the same position.
		/// </summary>
		bool SignatureMatches (IUnresolvedMethod candidate, MemberReferenceSpec methodSpec)
		{
			if (candidate.Name != methodSpec.MemberName)
				return false;
			if (candidate.Parameters.Count != methodSpec.ParameterTypes.Count ())
				return false;

			for (int i = 0; i < candidate.Parameters.Count; i++) {
				IParameter param = candidate.Parameters [i].CreateResolvedParameter (Resolver.TypeResolveContext);
				string parameterType = methodSpec.ParameterTypes.ElementAt (i);
				if (!param.Type.AsTypeReferenceSpec().Matches (parameterType.ParseType ()))
					return false;
			}
			return true;
		}

		bool CommentedOutClashingNamedExpression(NamedExpression namedExpression, string replacement)
		{
			if (namedExpression == null)
				return false;
			// The cast throws if the named expression's parent is not an array initializer.
			var namedExpressions = (ArrayInitializerExpression)namedExpression.Parent;

			bool hasClashingExpression;
			var range = RangeToCommentOutDueToClashing(namedExpressions.Elements.OfType<NamedExpression>(), namedExpression, replacement, out hasClashingExpression);
			if (!hasClashingExpression)
				return false;
			UpdateCollector.Insert (range.Start, "/*");
			UpdateCollector.Insert (range.End, "*/");
			context.Listener.Log (LogLevel.Info,
				"warning: Expression '{0}' in '{1}' ({2}:{3}) has been commented out due to member '{4}' being replaced with '{5}'.",
				namedExpression, Resolver.UnresolvedFile.FileName, range.Start, range.End, namedExpression.Name, replacement);
			return true;
		}

		/// <summary>
		/// Returns an empty range and sets the flag to false when no sibling already has the
		/// replacement name.
		/// </summary>
		SourceRange RangeToCommentOutDueToClashing (IEnumerable<NamedExpression> elements, NamedExpression namedExpression, string replacementName, out bool hasClashingExpression)
		{
			hasClashingExpression = elements.Any (ne => ne.Name == replacementName);
			if (!hasClashingExpression)
				return new SourceRange ();
			// The range takes in a neighbouring sibling, the following one or the preceding one
			// for the last element, so the commented-out text includes the separator next to it.
			return namedExpression != elements.Last () ?
			    new SourceRange (namedExpression.StartLocation.AsSourcePosition (), namedExpression.NextSibling.EndLocation.AsSourcePosition ()) :
			        new SourceRange (namedExpression.PrevSibling.StartLocation.AsSourcePosition (), namedExpression.EndLocation.AsSourcePosition ());
		}

		/// <summary>
		/// Returns the replacement config for a resolved member, or null when the member needs no
		/// replacement.
		/// </summary>
		protected abstract T ConfigFor(MemberReferenceSpec memberReference);

		/// <summary>
		/// Called only for replacements that are not simple renames; resolved is the member found
		/// at nodeToReplace.
		/// </summary>
		protected abstract void ApplyReplacement(IMember resolved, AstNode nodeToReplace, T replacement);
	}
}
