/*
 * Starts the GalnoVio program on the Xwt Gtk3 toolkit with menu icons turned off.
 */
using Xwt;

namespace ZalteLio
{
    class MainClass
    {
        public MainClass()
        {
        }

        public static void Main(string[] args)
        {
            GalnoVio.Program.ShowMenuIcons = false;
            GalnoVio.Program.Main(ToolkitType.Gtk3);
        }
    }
}
