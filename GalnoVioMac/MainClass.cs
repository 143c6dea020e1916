/*
 * Turns off the GalnoVio.Program ShowMenuIcons and UseAsync options, then runs
 * GalnoVio.Program.Main with the Xwt WPF toolkit.
 */
namespace GalnoVioMac
{
	internal static class MainClass
	{
		static void Main (string[] args)
		{
			GalnoVio.Program.ShowMenuIcons = false;
			GalnoVio.Program.UseAsync = false;
			GalnoVio.Program.Main (Xwt.ToolkitType.Wpf);
		}
	}
}
