/*
 * Integer constants for five scenes, numbered 0 through 4, with MainMenu first.
 */
namespace UnityConstants
{
    public static class Scenes
    {
		public const int MainMenu = 0;
		public const int Market = 1;
		public const int Office = 2;
		public const int Open_Office = 3;
		public const int Hotel = 4;
	}
}
