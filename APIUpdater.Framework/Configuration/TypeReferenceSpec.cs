namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// A type by namespace and name; a nested type also names its declaring type. The assembly that
    /// holds it is no part of what a spec matches.
    /// </summary>
    public class TypeReferenceSpec
    {
        public TypeReferenceSpec(string assemblyName, string @namespace, string entityName)
        {
            Namespace = @namespace;
            EntityName = entityName;
        }

        public string Namespace { get; }

        public string EntityName { get; }

        public TypeReferenceSpec DeclaringType { get; set; }

        /// <summary>
        /// "Namespace.Name", or "Namespace.Outer/Inner" for a nested type.
        /// </summary>
        public string FullyQualifiedName
        {
            get
            {
                if (DeclaringType != null)
                    return DeclaringType.FullyQualifiedName + "/" + EntityName;
                return string.IsNullOrEmpty(Namespace) ? EntityName : Namespace + "." + EntityName;
            }
        }

        /// <summary>
        /// Namespace and name agree, and so do the declaring types where both specs name one.
        /// </summary>
        public bool Matches(TypeReferenceSpec other)
        {
            return Namespace == other.Namespace && EntityName == other.EntityName
                && (DeclaringType == null || other.DeclaringType == null || DeclaringType.Matches(other.DeclaringType));
        }

        public override string ToString()
        {
            return FullyQualifiedName;
        }
    }
}
