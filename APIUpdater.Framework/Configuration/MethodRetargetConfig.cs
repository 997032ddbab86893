namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// A call target.Source(..., argument, ...) that becomes argument.Target(..., target, ...), where
    /// argument is the one at ArgumentToReplace.
    /// </summary>
    public class MethodRetargetConfig : MemberReferenceReplacementConfig
    {
        public MethodRetargetConfig(MemberReferenceSpec source, MemberReferenceSpec target, int argumentToReplace) : base(source, target)
        {
            ArgumentToReplace = argumentToReplace;
        }

        public int ArgumentToReplace { get; }
    }
}
