/*
 * Loads icon and splash images embedded in this assembly through pack URIs; Icon is built once in
 * the static constructor, while every Splash read builds a new BitmapImage.
 */
using System.Windows.Media.Imaging;

namespace Ralleria.VOCALOID
{
    /// <summary>Assets</summary>
    public static class Assets
    {
        /// <summary>Application Icon</summary>
        public static BitmapImage Icon { get; private set; } 

        static Assets()
        {
            Icon = new BitmapImage(AssemblyHelper.GetAbsoluteUri("Assets/Icon.ico"));
        }

        /// <summary>Application Splash Screen</summary>
        public static BitmapImage Splash
        {
            get { return new BitmapImage(AssemblyHelper.GetAbsoluteUri("Assets/splash.png")); }
        }
    }
}
