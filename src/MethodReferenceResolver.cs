/*
 * Finds the method an expression refers to by visiting the expression's parent node. For an
 * invocation, the arguments are resolved and overload resolution runs over the target's method
 * group. For an assignment of a method group to a delegate variable, the type arguments of the
 * left side's Func<> or Action<> type stand in for the arguments. When no candidate is found, the
 * result is null and a warning is logged, unless ResolutionFailureHelper finds an upgradable
 * obsolete member in the expression.
 */
using System;
using System.Linq;
using APIUpdater.Framework.Log;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.Resolver;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;

namespace CSharpUpdater
{
    internal class MethodReferenceResolver : DepthFirstAstVisitor<IMember>
    {
        private readonly CSharpUpdateContext context;

        private MethodReferenceResolver(CSharpUpdateContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// The expression must have a parent, because the parent node, such as the invocation or
        /// assignment, is what is visited.
        /// </summary>
        public static IMember Resolve(Expression expression, CSharpUpdateContext context)
        {
            return expression.Parent.AcceptVisitor(new MethodReferenceResolver(context));
        }

        public override IMember VisitInvocationExpression(InvocationExpression invocationExpression)
        {
            // The target must resolve to a method group; a delegate field or any other target
            // gives null.
            var targetResolve = context.Resolver.Resolve(invocationExpression.Target);
            var mgrr = targetResolve as MethodGroupResolveResult;
            if (mgrr == null)
                return null;

            var invocationParameters = invocationExpression.Arguments.Select(arg => context.Resolver.Resolve(arg));
            return ResolveOverload(invocationExpression.Target, mgrr, invocationParameters);
        }

        public override IMember VisitAssignmentExpression(AssignmentExpression assignmentExpression)
        {
            // The right side holds the method group and the left side supplies the delegate type,
            // as in "handler = Foo;" where handler is an Action<int>.
            return ResolveOverload(assignmentExpression.Right, assignmentExpression.Left);
        }

        private IMember ResolveOverload(Expression expression, AstNode delegateType)
        {
            var resolveResult = context.Resolver.Resolve(expression);
            var mgrr = resolveResult as MethodGroupResolveResult;
            if (mgrr == null)
                return null;

            // A group with exactly one method is returned without checking the delegate type.
            if (mgrr.Methods.Count() == 1)
                return mgrr.Methods.ElementAt(0);

            return ResolveOverloadDelegateType(expression, context.Resolver.Resolve(delegateType), mgrr);
        }

        private IMember ResolveOverloadDelegateType(Expression expression, ResolveResult variableType, MethodGroupResolveResult methodGroup)
        {
            // The result is 0 for Func<> and 1 for Action<>, the index into the types passed.
            var delegateType = IsDelegateOfGenericType(variableType, typeof(Func<>), typeof(Action<>));
            if (delegateType == -1)
            {
                context.Listener.Log(LogLevel.Warning, "{2} ({3}, {4}) Invalid delegate type ({1}) found in expression {0}. Only Func<> and Action<> delegates are supported. This may cause expected updates to not be applied.", expression, variableType, context.Resolver.UnresolvedFile.FileName, expression.StartLocation.Line, expression.StartLocation.Column);
                return null;
            }

            var pt = (ParameterizedType) variableType.Type;
            // For Func<>, the last type argument is the return type and is dropped, so
            // Func<int,string> gives the argument list [int], while Action<int,string> gives
            // [int,string].
            var args = pt.TypeArguments.Take(pt.TypeParameterCount - (delegateType == 0 ? 1 : 0)).Select(a => new ResolveResult(a));
            return ResolveOverload(expression, methodGroup, args);
        }

        private IMember ResolveOverload(Expression expression, MethodGroupResolveResult methodGroup, System.Collections.Generic.IEnumerable<ResolveResult> args)
        {
            // Runs with no argument names, allowing extension methods, params expansion and
            // optional parameters.
            var overloaded = methodGroup.PerformOverloadResolution(context.Resolver.Compilation, args.ToArray(), null, true, true, true, false);
            if (overloaded.FoundApplicableCandidate || overloaded.IsExtensionMethodInvocation)
                return overloaded.BestCandidate;

            // The warning is skipped when the failure involves members marked for automatic
            // upgrade.
            if (!HasReferencesToObsoleteMembers(expression, overloaded))
                context.Listener.Log(LogLevel.Warning, "{2} ({3}, {4}) Could not find the best candidate for '{0}' expression (Error: {1}). This may cause expected updates to not be applied.", expression + "(" + string.Join(", ", args.Select(a => a.Type.FullName)) + ")", overloaded.BestCandidateErrors, context.Resolver.UnresolvedFile.FileName, expression.StartLocation.Line, expression.StartLocation.Column);
            return null;
        }

        /// <summary>
        /// Also counts arguments that resolved as unknown members on UnityEngine.Component or
        /// UnityEngine.GameObject.
        /// </summary>
        private bool HasReferencesToObsoleteMembers(AstNode expression, OverloadResolution overloadResolution)
        {
            if (ResolutionFailureHelper.HasReferencesToObsoleteMembers(expression, context))
                return true;

            foreach (var arg in overloadResolution.Arguments)
            {
                var unknownMemberResolveResult = arg as UnknownMemberResolveResult;
                if (unknownMemberResolveResult == null)
                    continue;

                if (unknownMemberResolveResult.TargetType.FullName == "UnityEngine.Component" || unknownMemberResolveResult.TargetType.FullName == "UnityEngine.GameObject")
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the index of the first listed type whose full name contains the variable type's
        /// name without its arity suffix, or -1. For example, "System.Func`2[[...]]" becomes
        /// "System.Func", which is found in "System.Func`1", so any Func arity matches.
        /// </summary>
        private static int IsDelegateOfGenericType(ResolveResult varType, params Type[] delegateTypes)
        {
            if (varType == null || varType.Type.Kind != TypeKind.Delegate || varType.Type.TypeParameterCount == 0)
                return -1;

            var varTypeName = SafeGenericTypeNameFor(varType);
            for (var i = 0; i < delegateTypes.Length; i++)
            {
                if (delegateTypes[i].FullName.Contains(varTypeName))
                    return i;
            }

            return -1;
        }

        private static string SafeGenericTypeNameFor(ResolveResult varType)
        {
            // Throws when the reflection name has no backtick or begins with one.
            var typeName = RemoveGenericArity(varType.Type.ReflectionName);
            if (typeName != null)
                return typeName;

            throw new Exception(string.Format("Invalid generic delegate: {0}", varType.Type));
        }

        private static string RemoveGenericArity(string name)
        {
            var i = name.IndexOf('`');
            // An index of -1, meaning no backtick, or of 0 both give null.
            return i <= 0 ? null : name.Substring(0, i);
        }


    }
}
