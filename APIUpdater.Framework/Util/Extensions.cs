using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;

namespace APIUpdater.Framework.Util
{
    public static class Extensions
    {
        public static string NonWildcardOrDefault(this string memberName, string defaultName)
        {
            return memberName == MemberReferenceSpec.Wildcard ? defaultName : memberName;
        }

        /// <summary>
        /// Reads "Namespace.Name", or "Namespace.Outer/Inner" for a nested type.
        /// </summary>
        public static TypeReferenceSpec ParseType(this string typeName)
        {
            var nested = typeName.LastIndexOf('/');
            if (nested >= 0)
            {
                var declaringType = typeName.Substring(0, nested).ParseType();
                return new TypeReferenceSpec(null, declaringType.Namespace, typeName.Substring(nested + 1)) { DeclaringType = declaringType };
            }
            var dot = typeName.LastIndexOf('.');
            return new TypeReferenceSpec(null, dot < 0 ? string.Empty : typeName.Substring(0, dot), typeName.Substring(dot + 1));
        }

        /// <summary>
        /// Reflection names nested types "Outer+Inner"; IL, like the specs, "Outer/Inner".
        /// </summary>
        public static string NormalizedAsILInnerClassName(this string typeName)
        {
            return typeName.Replace('+', '/');
        }

        public static string ReflectionFullName(this TypeReferenceSpec type)
        {
            return type.FullyQualifiedName.Replace('/', '+');
        }

        /// <summary>
        /// The first index from which every argument up to the last is removed, or the argument count
        /// when the last one stays.
        /// </summary>
        public static int StartIndexForSequentialArgumentsRemoval(this int argumentCount, IEnumerable<int> removals)
        {
            var start = argumentCount;
            while (start > 0 && removals.Contains(start - 1))
                start--;
            return start;
        }
    }
}
