/*
 * Handler signature for balloon change events, passing BalloonChangedEventArgs.
 */
namespace Brinora.Telvonex.Native
{
	public delegate void BalloonChangedEventHandler(
		object sender, BalloonChangedEventArgs balevent);
}
