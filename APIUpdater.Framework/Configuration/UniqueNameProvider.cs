namespace APIUpdater.Framework.Configuration
{
    public class UniqueNameProvider
    {
        public static readonly UniqueNameProvider Instance = new UniqueNameProvider();

        /// <summary>
        /// An identifier made of the name and the position, so distinct positions give distinct names.
        /// </summary>
        public string MakeName(string name, int line, int column)
        {
            return string.Format("{0}_{1}_{2}", name, line, column);
        }
    }
}
