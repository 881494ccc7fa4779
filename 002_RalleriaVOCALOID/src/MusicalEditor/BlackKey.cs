/*
 * A KeyBase kind that UIKeyboard draws as a plain rectangle.
 */
using System.Windows;

namespace Ralleria.VOCALOID.MusicalEditor
{
	public class BlackKey : KeyBase
	{
	}
}
