/*
 * Holds the configuration of changes for an update and, set after construction rather than by the
 * constructor, the listener for its log messages.
 */
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Log;

namespace APIUpdater.Framework.Core
{
    public class APIUpdaterContext
    {
        public APIUpdaterContext(IConfigurationProvider configuration)
        {
            Configuration = configuration;
        }

        public IConfigurationProvider Configuration { get; }

        public IAPIUpdaterListener Listener { get; set; }
    }
}
