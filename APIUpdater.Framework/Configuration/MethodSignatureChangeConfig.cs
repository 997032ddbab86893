using System.Collections.Generic;

namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// A method whose arguments at the indexes of Removals are no longer taken.
    /// </summary>
    public class MethodSignatureChangeConfig : MemberReferenceConfig
    {
        public MethodSignatureChangeConfig(MemberReferenceSpec source, IEnumerable<int> removals) : base(source)
        {
            Removals = removals;
        }

        public IEnumerable<int> Removals { get; }
    }
}
