/*
 * Internal two-value enum in which joystick is 0 and button is 1.
 */
namespace PropHunt.Input.UI
{
    internal enum ButtonSpawnerSourceType
    {
        joystick, button
    }
}
