/*
 * Handler signature for response submitted events, passing ResponseSubmittedEventArgs.
 */
namespace Brinora.Telvonex.Native
{
	public delegate void ResponseSubmittedEventHandler(
		object sender, ResponseSubmittedEventArgs respevent);
}
