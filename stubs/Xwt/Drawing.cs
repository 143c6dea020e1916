// Stand-in for the Xwt UI toolkit's Xwt.Drawing, written from this project's calls: GDK loads the images.
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xwt.Drawing
{
    public class Image
    {
        internal readonly Gdk.Pixbuf Pixbuf;

        private Image(Gdk.Pixbuf pixbuf)
        {
            Pixbuf = pixbuf;
        }

        /// <summary>
        /// The image embedded under this name in the calling assembly; throws when there is none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Image FromResource(string resource)
        {
            return new Image(new Gdk.Pixbuf(Assembly.GetCallingAssembly(), resource));
        }
    }

    public struct Color
    {
        internal readonly Gdk.RGBA Rgba;

        internal Color(Gdk.RGBA rgba)
        {
            Rgba = rgba;
        }

        internal Color(byte red, byte green, byte blue)
        {
            Rgba = new Gdk.RGBA { Red = red / 255.0, Green = green / 255.0, Blue = blue / 255.0, Alpha = 1 };
        }
    }

    public static class Colors
    {
        public static readonly Color LightGreen = new Color(144, 238, 144);

        public static readonly Color OrangeRed = new Color(255, 69, 0);
    }
}
