/*
 * Pairs a member spec with the spec of the member that replaces its uses.
 */
namespace APIUpdater.Framework.Configuration
{
    public class MemberReferenceReplacementConfig : MemberReferenceConfig
    {
        public MemberReferenceReplacementConfig(MemberReferenceSpec source, MemberReferenceSpec target) : base(source)
        {
            Target = target;
        }

        public MemberReferenceSpec Target { get; }

        /// <summary>
        /// The member stays in its type: only its name changes.
        /// </summary>
        public bool IsSimpleNameReplacement()
        {
            // Only the declaring types are compared, so a differing parameter list or return type
            // still counts as simple.
            return Source.DeclaringType.Matches(Target.DeclaringType);
        }

        public override string ToString()
        {
            return Source + " -> " + Target;
        }
    }
}
