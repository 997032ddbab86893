/*
 * Pairs the spec of a type whose uses are replaced with the spec of its replacement.
 */
namespace APIUpdater.Framework.Configuration
{
    public class TypeReplacementConfig
    {
        public TypeReplacementConfig(TypeReferenceSpec source, TypeReferenceSpec target)
        {
            Source = source;
            Target = target;
        }

        public TypeReferenceSpec Source { get; }

        public TypeReferenceSpec Target { get; }
    }
}
