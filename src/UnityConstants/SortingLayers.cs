/*
 * Holds one integer sorting layer constant, Default, equal to 0.
 */
namespace UnityConstants
{
    public static class SortingLayers
    {
		public const int Default = 0;
	}
}
