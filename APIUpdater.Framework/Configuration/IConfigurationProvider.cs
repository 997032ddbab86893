/*
 * Supplies the lists of changes an update makes: types, member references, removals, retargets,
 * signature changes and string-based calls to replace. FindMatch takes the first replacement whose
 * Source spec matches a member.
 */
using System.Collections.Generic;
using System.Linq;

namespace APIUpdater.Framework.Configuration
{
    public interface IConfigurationProvider
    {
        IEnumerable<TypeReplacementConfig> TypesToReplace { get; }

        IEnumerable<MemberReferenceReplacementConfig> MemberReferencesToReplace { get; }

        IEnumerable<MemberReferenceConfig> MemberReferencesToRemove { get; }

        IEnumerable<MethodRetargetConfig> MethodRetargets { get; }

        IEnumerable<MethodSignatureChangeConfig> MethodSignatureChanges { get; }

        IEnumerable<MemberReferenceConfig> StringBasedMethodsToReplace { get; }
    }

    public static class ConfigurationExtensions
    {
        public static MemberReferenceReplacementConfig FindMatch(this IEnumerable<MemberReferenceReplacementConfig> replacements, MemberReferenceSpec member)
        {
            // Null when none matches; a wildcard Source matches every member of its type, so when
            // several match, list order decides.
            return replacements.FirstOrDefault(replacement => replacement.Source.Matches(member));
        }
    }
}
