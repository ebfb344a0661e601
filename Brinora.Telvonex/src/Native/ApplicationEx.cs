/*
 * Message-loop helpers: process pending window messages, or end the loop.
 */
using System.Windows.Forms;

namespace Brinora.Telvonex.Native
{
	public sealed class ApplicationEx
	{
		private ApplicationEx()
		{
		}

		public static void DoEvents()
		{
			Application.DoEvents();
		}

		public static void Exit()
		{
			Application.Exit();
		}
	}
}
