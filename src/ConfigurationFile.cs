/*
 * Reads the changes to make from a plain text file, one a line: its kind, then its specs. Blank lines
 * and lines that start with '#' are skipped. A type is "Namespace.Name" ("Namespace.Outer/Inner" when
 * nested), a member "Namespace.Type::Name", a method "Namespace.Type::Name(ParamType,ParamType)":
 *
 *   type         Old.Widget -> New.Gadget
 *   member       Old.Widget::size -> Old.Widget::Size
 *   remove       Old.Widget::Refresh(System.Int32,System.String)
 *   retarget     Old.Widget::AttachTo(Old.Panel) -> Old.Panel::Attach(Old.Widget) 0
 *   signature    Old.Widget::Draw(System.Int32,System.String,System.Boolean) 1,2
 *   addcomponent UnityEngine.GameObject::AddComponent(System.String)
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Util;

namespace CSharpUpdater
{
    /// <summary>
    /// Reads the whole file in its constructor; each property then exposes one of the lists it
    /// filled, in file order, so FindMatch's first match is the earliest matching line.
    /// </summary>
    internal class ConfigurationFile : IConfigurationProvider
    {
        private readonly List<TypeReplacementConfig> typesToReplace = new List<TypeReplacementConfig>();
        private readonly List<MemberReferenceReplacementConfig> memberReferencesToReplace = new List<MemberReferenceReplacementConfig>();
        private readonly List<MemberReferenceConfig> memberReferencesToRemove = new List<MemberReferenceConfig>();
        private readonly List<MethodRetargetConfig> methodRetargets = new List<MethodRetargetConfig>();
        private readonly List<MethodSignatureChangeConfig> methodSignatureChanges = new List<MethodSignatureChangeConfig>();
        private readonly List<MemberReferenceConfig> stringBasedMethodsToReplace = new List<MemberReferenceConfig>();

        public ConfigurationFile(string path)
        {
            // Each line is trimmed before the empty and '#' checks, so indented comments and
            // whitespace-only lines are skipped too.
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                // A null separator array splits on any whitespace and drops empty entries, so
                // words[1] is the first spec however many spaces come before it; a spec itself can
                // hold no space, since "(System.Int32, System.String)" would split into two words.
                var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                switch (words[0])
                {
                    case "type":
                        // words[2] is the arrow and is not checked; words[3] is the target, and a
                        // line with too few words throws IndexOutOfRangeException rather than
                        // FormatException.
                        typesToReplace.Add(new TypeReplacementConfig(words[1].ParseType(), words[3].ParseType()));
                        break;
                    case "member":
                        memberReferencesToReplace.Add(new MemberReferenceReplacementConfig(Member(words[1]), Member(words[3])));
                        break;
                    case "remove":
                        memberReferencesToRemove.Add(new MemberReferenceConfig(Member(words[1])));
                        break;
                    case "retarget":
                        // The trailing integer is the index of the argument that becomes the new
                        // call's receiver; int.Parse throws FormatException on a non-number.
                        methodRetargets.Add(new MethodRetargetConfig(Member(words[1]), Member(words[3]), int.Parse(words[4])));
                        break;
                    case "signature":
                        // words[2] is a comma-separated list of argument indexes with no spaces,
                        // e.g. "1,2" removes the second and third arguments.
                        methodSignatureChanges.Add(new MethodSignatureChangeConfig(Member(words[1]), words[2].Split(',').Select(int.Parse).ToList()));
                        break;
                    case "addcomponent":
                        stringBasedMethodsToReplace.Add(new MemberReferenceConfig(Member(words[1])));
                        break;
                    default:
                        // Any other first word stops the whole read, so no partial configuration
                        // is returned.
                        throw new FormatException(path + ": unknown kind of change in '" + line + "'");
                }
            }
        }

        public IEnumerable<TypeReplacementConfig> TypesToReplace { get { return typesToReplace; } }

        public IEnumerable<MemberReferenceReplacementConfig> MemberReferencesToReplace { get { return memberReferencesToReplace; } }

        public IEnumerable<MemberReferenceConfig> MemberReferencesToRemove { get { return memberReferencesToRemove; } }

        public IEnumerable<MethodRetargetConfig> MethodRetargets { get { return methodRetargets; } }

        public IEnumerable<MethodSignatureChangeConfig> MethodSignatureChanges { get { return methodSignatureChanges; } }

        public IEnumerable<MemberReferenceConfig> StringBasedMethodsToReplace { get { return stringBasedMethodsToReplace; } }

        /// <summary>
        /// Splits at the first "::": before it the declaring type, after it the name, with a
        /// parameter list only for methods; the return type is always null, so it never constrains
        /// Matches.
        /// </summary>
        private static MemberReferenceSpec Member(string spec)
        {
            var separator = spec.IndexOf("::", StringComparison.Ordinal);
            var declaringType = spec.Substring(0, separator).ParseType();
            var name = spec.Substring(separator + 2);
            var parenthesis = name.IndexOf('(');
            // Without a parenthesis the spec is a field or property, and the name may be the
            // wildcard "*".
            if (parenthesis < 0)
                return new MemberReferenceSpec(declaringType, name, null, false, new string[0]);
            // Takes the text between '(' and the last character, taken to be ')'; e.g.
            // "Draw(System.Int32,System.String)" gives System.Int32 and System.String, and
            // "Refresh()" gives an empty array while still being a method.
            var parameterTypes = name.Substring(parenthesis + 1, name.Length - parenthesis - 2).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return new MemberReferenceSpec(declaringType, name.Substring(0, parenthesis), null, true, parameterTypes);
        }
    }
}
