using System.Collections.Generic;
using System.Linq;

namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// A field, property or method by declaring type and name, a method also by its parameter types'
    /// full names. The name "*" stands for every member of the type.
    /// </summary>
    public class MemberReferenceSpec
    {
        public const string Wildcard = "*";

        public enum ReferenceSubcomponent
        {
            Name
        }

        public MemberReferenceSpec(string assemblyName, string @namespace, string typeName, string memberName, TypeReferenceSpec returnType)
            : this(new TypeReferenceSpec(assemblyName, @namespace, typeName), memberName, returnType, false, new string[0])
        {
        }

        public MemberReferenceSpec(TypeReferenceSpec declaringType, string memberName, TypeReferenceSpec returnType, bool isMethod, string[] parameterTypes)
        {
            DeclaringType = declaringType;
            MemberName = memberName;
            ReturnType = returnType;
            IsMethod = isMethod;
            ParameterTypes = parameterTypes;
        }

        public TypeReferenceSpec DeclaringType { get; }

        public string MemberName { get; }

        public TypeReferenceSpec ReturnType { get; }

        public bool IsMethod { get; }

        public IEnumerable<string> ParameterTypes { get; }

        public IList<string> GenericArguments { get; set; }

        public bool IsWildcard(ReferenceSubcomponent subcomponent)
        {
            return MemberName == Wildcard;
        }

        /// <summary>
        /// The declaring types agree and, unless either name is the wildcard, so do the names, whether
        /// both are methods, the parameter types of methods, and the return types where both specs give one.
        /// </summary>
        public bool Matches(MemberReferenceSpec other)
        {
            if (!DeclaringType.Matches(other.DeclaringType))
                return false;
            if (IsWildcard(ReferenceSubcomponent.Name) || other.IsWildcard(ReferenceSubcomponent.Name))
                return true;
            return MemberName == other.MemberName && IsMethod == other.IsMethod
                && (!IsMethod || ParameterTypes.SequenceEqual(other.ParameterTypes))
                && (ReturnType == null || other.ReturnType == null || ReturnType.Matches(other.ReturnType));
        }

        public override string ToString()
        {
            return DeclaringType + "::" + MemberName + (IsMethod ? "(" + string.Join(",", ParameterTypes) + ")" : string.Empty);
        }
    }
}
