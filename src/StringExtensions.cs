using System.Collections.Generic;
using System.Linq;
using ICSharpCode.NRefactory.CSharp.Resolver;
using ICSharpCode.NRefactory.TypeSystem;

namespace CSharpUpdater
{
    public static class StringExtensions
    {
        public static string QualifyAsRequired(this string unqualifiedTypeName, string @namespace, ISet<string> namespacesInScope, CSharpAstResolver resolver)
        {
            if (string.IsNullOrWhiteSpace(@namespace))
                return unqualifiedTypeName;
            if (!namespacesInScope.Contains(@namespace))
                return @namespace + "." + unqualifiedTypeName;
            // Can happen e.g. when using UnityEngine and a type with the same name as one in namespace
            // UnityEngine (e.g. `AssetBundle`) is referenced. We have to bring the compiler in a position where it
            // can differentiate between the two - and fully qualifying the name is the most robust way of doing so.
            // This brings the invariant that all type names are fully qualified now "as necessary".
            if (HasNameClashWith(resolver, namespacesInScope, @namespace, unqualifiedTypeName))
                return @namespace + "." + unqualifiedTypeName;
            return unqualifiedTypeName;
        }

        private static bool HasNameClashWith(CSharpAstResolver resolver, ISet<string> namespacesInScope, string candidateNamespace, string unqualifiedTypeName)
        {
            return
                resolver
                .Compilation
                .GetAllTypeDefinitions()
                .Any(t => NameClashChecker(t, candidateNamespace, unqualifiedTypeName, namespacesInScope));
        }

        private static bool NameClashChecker(ITypeDefinition t, string candidateNamespace, string unqualifiedTypeName,
            ISet<string> namespacesInScope)
        {
            return
                t.Name == unqualifiedTypeName
                && t.Namespace != candidateNamespace
                && (namespacesInScope.Contains(t.Namespace) || string.IsNullOrWhiteSpace(t.Namespace));
        }
    }
}
