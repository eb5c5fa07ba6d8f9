/*
 * Two-value enum naming the Compact and Indent JSON text modes.
 */
namespace SimpleJSON
{
	public enum JSONTextMode
	{
		Compact,
		Indent
	}
}
