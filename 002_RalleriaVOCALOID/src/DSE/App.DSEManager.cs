using Ralleria.VOCALOID.DSE;

namespace Ralleria.VOCALOID
{
    public partial class App
    {
        /// <summary>
        /// The service key store used by the content, news and activation requests; null until
        /// the start makes it, and the requests refuse to run without it.
        /// </summary>
        public static DSEManager DSEManager { get; set; }
    }
}
