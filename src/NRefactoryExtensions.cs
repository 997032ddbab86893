/*
 * Converts NRefactory types, members and methods into the updater's TypeReferenceSpec and
 * MemberReferenceSpec values so they can be matched against configured specs, and adds small node
 * helpers for log text and sibling lookup. Methods are described by their declaring type, return
 * type, parameter full names and generic parameter names, and other members only by namespace,
 * type name, member name and return type.
 */
using System.Linq;
using System.Text;
using APIUpdater.Framework.Configuration;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.TypeSystem;
using ICSharpCode.NRefactory.TypeSystem.Implementation;
using APIUpdater.Framework.Util;


namespace CSharpUpdater
{
    internal static class NRefactoryExtensions
    {
        /// <summary>
        /// Produces "file (line,column)" from the node's start location, for use in log messages.
        /// </summary>
        public static string SourceCodeInformation(this AstNode self, IUnresolvedFile file)
        {
            return string.Format("{0} ({1},{2})", file.FileName, self.StartLocation.Line, self.StartLocation.Column);
        }

        /// <summary>
        /// The type itself is tested first; only when it fails are all base type definitions
        /// checked.
        /// </summary>
        public static bool IsSameOrSubTypeOf(this IType type, TypeReferenceSpec candidateBaseType)
        {
            if (candidateBaseType.Matches(type.AsTypeReferenceSpec()))
                return true;

            return type.GetAllBaseTypeDefinitions().Any(bt => bt.AsTypeReferenceSpec().Matches(candidateBaseType));
        }

        /// <summary>
        /// A specialized method, such as a generic instantiation, is described through its
        /// MemberDefinition, so the spec reflects the declaration rather than the substituted type
        /// arguments.
        /// </summary>
        public static MemberReferenceSpec AsMemberReferenceSpec(this IMember self)
        {
            var specializedMethod = self as SpecializedMethod;
            if (specializedMethod != null)
                return MemberReferenceSpecForMethod((DefaultResolvedMethod)specializedMethod.MemberDefinition);

            var resolvedMethod = self as DefaultResolvedMethod;
            if (resolvedMethod != null)
                return MemberReferenceSpecForMethod(resolvedMethod);

            return new MemberReferenceSpec(null, self.DeclaringType.Namespace, self.DeclaringType.Name, self.Name, self.ReturnType.AsTypeReferenceSpec());
        }

        public static TypeReferenceSpec AsTypeReferenceSpec(this IType self)
        {
            // Arrays are reduced to their element type, so int[] and int yield the same spec.
            var arrayType = self as ArrayType;
            if (arrayType != null)
                self = arrayType.ElementType;

            var type = self;
            var spec = new TypeReferenceSpec(null, type.Namespace, TypeNameWithGenericArgsFrom(type));
            var nested = spec;
            while (type.DeclaringType != null)
            {
                type = type.DeclaringType;
                nested.DeclaringType = new TypeReferenceSpec(null, type.Namespace, TypeNameWithGenericArgsFrom(type));
                nested = nested.DeclaringType;
            }

            return spec;
        }

        /// <summary>
        /// For a parameterized type with arguments A and B this yields "Name&lt;A,B&gt;": each
        /// normalized argument is followed by a comma, and the last comma is removed before "&gt;"
        /// is added.
        /// </summary>
        private static string TypeNameWithGenericArgsFrom(IType type)
        {
            var parameterizedType = type as ParameterizedType;
            if (parameterizedType == null)
                return type.Name;

            var name = new StringBuilder(type.Name);
            name.Append("<");
            foreach (var arg in parameterizedType.TypeArguments)
            {
                name.Append(arg.ReflectionName.NormalizedAsILInnerClassName());
                name.Append(",");
            }
            name.Remove(name.Length - 1, 1);
            name.Append(">");

            return name.ToString();
        }

        private static MemberReferenceSpec MemberReferenceSpecForMethod(IMethod m)
        {
            // Parameters are recorded by full type name in declaration order, and the method's
            // type parameter names become GenericArguments.
            var spec = new MemberReferenceSpec(m.DeclaringType.AsTypeReferenceSpec(), m.Name, m.ReturnType.AsTypeReferenceSpec(), true, m.Parameters.Select(up => up.Type.FullName).ToArray());
            spec.GenericArguments = m.TypeParameters.Select(tp => tp.Name).ToList();

            return spec;
        }

        /// <summary>
        /// Returns the last token that directly follows this node before the next non-token
        /// sibling, or this node itself when the next sibling is not a token. For node N followed
        /// by tokens t1 and t2 and then node M, the result is t2; if only tokens follow, it is the
        /// last of them; with no next sibling it is null.
        /// </summary>
        public static AstNode NextNonTokenSibling(this AstNode self)
        {
            var sibling = self.NextSibling;
            var lastSibling = sibling;
            while (sibling != null && sibling.NodeType == NodeType.Token)
            {
                lastSibling = sibling;
                sibling = sibling.NextSibling;
            }

            return sibling == null ? lastSibling : sibling.PrevSibling;
        }
    }
}
