/*
 * Exposes the kernel32 Beep call, which plays a tone at the given frequency in hertz for the given
 * number of milliseconds.
 */
using System.Runtime.InteropServices;

namespace Draverix.SystemFrameworks.Win32Interop
{
	public class BeepSpeaker
	{

		[DllImport("kernel32.dll")]
		public static extern bool Beep(int frequency, int duration);
		

		private static void DoBeep(int frequency, int duration)
		{
			Beep(frequency,duration);

		}

	}
}
