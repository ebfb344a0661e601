/*
 * Plays a wave sound read from a stream (the notification sounds).
 */
using System.IO;

namespace Brinora.Telvonex.Native
{
	public class SoundPlayer : System.Media.SoundPlayer
	{
		public SoundPlayer(Stream stream) : base(stream)
		{
		}
	}
}
