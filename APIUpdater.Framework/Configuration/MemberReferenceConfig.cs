namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// A change to the uses of one member (a removal, or a call to replace by a string-based one).
    /// </summary>
    public class MemberReferenceConfig
    {
        public MemberReferenceConfig(MemberReferenceSpec source)
        {
            Source = source;
        }

        public MemberReferenceSpec Source { get; }
    }
}
