/*
 * Reports whether an invocation or member-access chain refers anywhere to a member or type
 * carrying an ObsoleteAttribute whose first argument contains "(UnityUpgradable)". The visitor
 * recurses through each Target, so for a.B().C it checks C, a.B(), B and a in turn and stops at
 * the first hit. Nodes other than invocations and member references fall to the base visitor.
 * MethodReferenceResolver uses the result to suppress failure warnings.
 */
using System;
using System.Linq;
using APIUpdater.Framework.Log;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;

namespace CSharpUpdater
{
    internal class ResolutionFailureHelper : DepthFirstAstVisitor<bool>
    {
        private readonly CSharpUpdateContext context;

        private ResolutionFailureHelper(CSharpUpdateContext context)
        {
            this.context = context;
        }

        public static bool HasReferencesToObsoleteMembers(AstNode astNode, CSharpUpdateContext context)
        {
            return astNode.AcceptVisitor(new ResolutionFailureHelper(context));
        }

        public override bool VisitInvocationExpression(InvocationExpression invocationExpression)
        {
            // The target is tested directly before the visitor recurses into it.
            return IsMemberMarkedAsObsolete(invocationExpression.Target) || invocationExpression.Target.AcceptVisitor(this);
        }

        public override bool VisitMemberReferenceExpression(MemberReferenceExpression mre)
        {
            // Checks are ordered target, member name, then deeper targets, and stop at the first
            // hit.
            if (IsMemberMarkedAsObsolete(mre.Target))
                return true;

            if (IsMemberMarkedAsObsolete(mre.MemberNameToken))
                return true;

            if (mre.Target.AcceptVisitor(this))
                return true;

            return false;
        }

        private bool IsMemberMarkedAsObsolete(AstNode expression)
        {
            var resolveResult = context.Resolver.Resolve(expression);
            // Error results and unknown types count as not obsolete.
            if (resolveResult.IsError || resolveResult.Type.Kind == TypeKind.Unknown)
                return false;

            var mrr = resolveResult as MemberResolveResult;
            if (mrr != null)
                return ContainsAttribute<ObsoleteAttribute>(mrr.Member.Attributes);

            var trr = resolveResult as TypeResolveResult;
            if (trr == null || trr.Type.Kind == TypeKind.Unknown)
                return false;

            // A type result's attributes are read from its type definition.
            var type = trr.Type.GetDefinition();
            return type != null && ContainsAttribute<ObsoleteAttribute>(type.Attributes);
        }

        private static bool ContainsAttribute<T>(System.Collections.Generic.IEnumerable<IAttribute> attributes)
        {
            var type = typeof (T);
            // Attribute types are compared by full name, and there must be exactly two positional
            // arguments, with the first containing "(UnityUpgradable)".
            return attributes.Any(attr => attr.AttributeType.FullName == type.FullName && attr.PositionalArguments.Count == 2 && attr.PositionalArguments[0].ToString().Contains("(UnityUpgradable)"));
        }
    }
}
