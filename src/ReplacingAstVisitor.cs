/*
 * Base of the visitors that rewrite a file. It gives them the context they share, with its
 * configuration, resolver and collector, the namespaces that the file's using declarations bring
 * into scope, and the member that a node refers to.
 */
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core.Replacements;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.Resolver;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;

namespace CSharpUpdater
{
    internal abstract class ReplacingAstVisitor : DepthFirstAstVisitor
    {
        protected readonly CSharpUpdateContext context;

        protected ReplacingAstVisitor(CSharpUpdateContext context)
        {
            this.context = context;
            Usings = new HashSet<string>(context.Resolver.RootNode.Descendants.OfType<UsingDeclaration>().Select(u => u.Namespace));
        }

        protected IConfigurationProvider Configuration
        {
            get { return context.Configuration; }
        }

        protected CSharpAstResolver Resolver
        {
            get { return context.Resolver; }
        }

        protected IUpdateCollector<object> UpdateCollector
        {
            get { return context.Collector; }
        }

        protected ISet<string> Usings { get; private set; }

        /// <summary>
        /// A field or property directly, the overload that a method group stands for through
        /// MethodReferenceResolver, and the method that an invocation calls; else null.
        /// </summary>
        protected IMember ResolveMember(AstNode node)
        {
            var resolveResult = Resolver.Resolve(node);
            if (resolveResult is MethodGroupResolveResult)
                return MethodReferenceResolver.Resolve((Expression)node, context);
            var memberResult = resolveResult as MemberResolveResult;
            return memberResult == null ? null : memberResult.Member;
        }

        protected IMember ResolveMethod(Expression expression)
        {
            return ResolveMember(expression);
        }
    }
}
