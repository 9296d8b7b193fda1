using System.Drawing;

namespace BravoNix.Properties
{
    /// <summary>
    /// The program's pictures. The splash screen's banner art is missing: a blank placeholder of
    /// the splash screen's size stands in for it.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap SplashScreenBanner
        {
            get
            {
                Bitmap Banner = new Bitmap(440, 240);
                using (Graphics g = Graphics.FromImage(Banner))
                    g.Clear(Color.White);
                return Banner;
            }
        }
    }
}
