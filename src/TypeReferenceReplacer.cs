using System;
using System.Linq;
using APIUpdater.Framework.Configuration;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;

namespace CSharpUpdater
{
    internal class TypeReferenceReplacer : ReplacingAstVisitor
    {
        public TypeReferenceReplacer(CSharpUpdateContext context) : base(context)
        {
        }

        public override void VisitSimpleType(SimpleType simpleType)
        {
            base.VisitSimpleType(simpleType);
            ReplaceIfTypeReferencesMatches(simpleType);
        }

        public override void VisitTypeParameterDeclaration(TypeParameterDeclaration typeParameterDeclaration)
        {
            base.VisitTypeParameterDeclaration(typeParameterDeclaration);
            ReplaceIfTypeReferencesMatches(typeParameterDeclaration);
        }

        public override void VisitMemberType(MemberType memberType)
        {
            base.VisitMemberType(memberType);
            ReplaceIfTypeReferencesMatches(memberType);
        }

        // Only checking identifier expressions can lead to a lot of false-positives, but we use the resolver to 
        // reduce the number of results as much as possible. 
        public override void VisitIdentifierExpression(IdentifierExpression identifierExpression)
        {
            base.VisitIdentifierExpression(identifierExpression);
            ReplaceIfTypeReferencesMatches(identifierExpression);
        }

        // Only checking member reference expressions can lead to a lot of false-positives, but we use the resolver to 
        // reduce the number of results as much as possible.
        public override void VisitMemberReferenceExpression(MemberReferenceExpression memberReferenceExpression)
        {
            base.VisitMemberReferenceExpression(memberReferenceExpression);
            ReplaceIfTypeReferencesMatches(memberReferenceExpression);
        }

        private void ReplaceIfTypeReferencesMatches(AstNode node)
        {
            var resolveResult = Resolver.Resolve(node) as TypeResolveResult;
            if (resolveResult == null || resolveResult.Type.Kind == TypeKind.UnboundTypeArgument)
                return;
            var other = resolveResult.Type.AsTypeReferenceSpec();
            var toReplace = Configuration.TypesToReplace.SingleOrDefault(candidate => candidate.Source.Matches(other));
            if (toReplace == null)
                return;
            // Because types may have namespace clashes we have to ensure that we qualify their names as required.
            var typeReplacementTypeName = toReplace.Target.EntityName.QualifyAsRequired(
                toReplace.Target.Namespace,
                Usings,
                context.Resolver);
            UpdateCollector.Replace(node.AsSourceRange(), typeReplacementTypeName);
        }
    }
}
