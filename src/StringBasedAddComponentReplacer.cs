using System;
using System.Linq;
using APIUpdater.Framework.Configuration;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.Resolver;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;
using ICSharpCode.NRefactory.TypeSystem.Implementation;

namespace CSharpUpdater
{
    internal class StringBasedAddComponentReplacer : ReplacingAstVisitor
    {
        public StringBasedAddComponentReplacer(CSharpUpdateContext context) : base(context)
        {
        }

        public override void VisitInvocationExpression(InvocationExpression invocationExpression)
        {
            base.VisitInvocationExpression(invocationExpression);
            var componentArg = IsInvocationToStringBasedAddComponent(invocationExpression);
            if (componentArg == null)
                return;
            var literalComponentName = TryResolveLiteralComponentName(componentArg);
            IType resolvedComponentType;
            // The component type can only be used when the name is a compile time constant
            // that resolves to a known type.
            if (literalComponentName == null || (resolvedComponentType = ResolveComponentType(literalComponentName)).Kind == TypeKind.Unknown)
            {
                UpdateUnresolvableComponentType(invocationExpression, componentArg);
                return;
            }
            UpdateResolvedComponentType(invocationExpression, resolvedComponentType);
        }

        private void UpdateResolvedComponentType(InvocationExpression invocationExpression,
            IType resolvedComponentType)
        {
            // NOTE: we have to consider namespaces in scope because the type name may
            // clash with a type of the same name in another namespace in scope.
            var qualifiedTypeName = resolvedComponentType.Name.QualifyAsRequired(resolvedComponentType.Namespace, Usings,
                Resolver);
            UpdateCollector.Replace(invocationExpression.Arguments.Single().AsSourceRange(), "");
            UpdateCollector.Insert(invocationExpression.LParToken.StartLocation.AsSourcePosition(),
                "<" + qualifiedTypeName + ">");
        }

        private void UpdateUnresolvableComponentType(InvocationExpression invocationExpression, AstNode componentArg)
        {
            var memberRef = invocationExpression.Target as MemberReferenceExpression;
            var target = memberRef == null ? invocationExpression.Target : memberRef.Target;
            // Target has to become an explicit argument.
            var isStaticReference = memberRef == null;
            UpdateCollector.Insert(target.StartLocation.AsSourcePosition(), ScriptUpdatingConstants.RuntimeHelperClass.FullName + (isStaticReference ? "." : ""));
            // For an implicit reference such as `AddComponent("name")` - the AST doesn't even have a dedicated
            // node for implicit references - we insert an explicit `this` as the first argument.
            // Otherwise the replacement is `o.AddComponent("name")` -> `RuntimeHelper.AddComponent(o, "...", "name")`,
            // so we have to move the recorded target into the argument list.
            if (isStaticReference)
            {
                UpdateCollector.Insert(componentArg.StartLocation.AsSourcePosition(), "this");
            }
            else
            {
                // Move the target node to the position of the component argument.
                UpdateCollector.Move(target.AsSourceRange(), componentArg.StartLocation.AsSourcePosition());
            }
            UpdateCollector.Insert(componentArg.StartLocation.AsSourcePosition(),
                ", \"" + invocationExpression.SourceCodeInformation(Resolver.UnresolvedFile) + "\", "
                );
        }

        private IType ResolveComponentType(string literalComponentName)
        {
            var namedTypeNameSpecifiedAsString = Resolver.Compilation.FindType(new FullTypeName(literalComponentName));
            if (namedTypeNameSpecifiedAsString.Kind != TypeKind.Unknown)
                return namedTypeNameSpecifiedAsString;

            // Most users will not explicitly add the `UnityEngine.` namespace, so we try a little harder
            // to resolve the component type.
            var typeFromNamespace = Resolver.Compilation.FindType(new FullTypeName("UnityEngine." + literalComponentName));
            if (typeFromNamespace.Kind != TypeKind.Unknown)
                return typeFromNamespace;

            // Finally, try each of the namespaces in scope.
            var typeInScope = Usings
                .Select(ns => Resolver.Compilation.FindType(new FullTypeName(ns + "." + literalComponentName)))
                .FirstOrDefault(r => r.Kind != TypeKind.Unknown);
            return typeInScope ?? new UnknownType(new FullTypeName(literalComponentName));
        }

        private string TryResolveLiteralComponentName(Expression componentArg)
        {
            var resolveResult = Resolver.Resolve(componentArg);
            if (resolveResult == null || !resolveResult.IsCompileTimeConstant)
                return null;
            return (string) resolveResult.ConstantValue;
        }

        private Expression IsInvocationToStringBasedAddComponent(InvocationExpression invocationExpression)
        {
            var resolvedMethod = ResolveMethod(invocationExpression);
            if (resolvedMethod == null)
                return null;
            var other = resolvedMethod.AsMemberReferenceSpec();
            var callingNamedMethodToReplace =
                Configuration.StringBasedMethodsToReplace.SingleOrDefault(c => c.Source.Matches(other));
            if (callingNamedMethodToReplace == null)
                return null;
            return invocationExpression.Arguments.Single();
        }
    }
}
