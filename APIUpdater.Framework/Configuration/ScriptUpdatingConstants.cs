namespace APIUpdater.Framework.Configuration
{
    public static class ScriptUpdatingConstants
    {
        /// <summary>
        /// The engine's class whose AddComponent(gameObject, sourceInfo, name) a rewritten script calls
        /// where the component's type is not known when it is updated.
        /// </summary>
        public static class RuntimeHelperClass
        {
            public const string FullName = "UnityEngine.ScriptUpdating.RuntimeHelper";
        }
    }
}
