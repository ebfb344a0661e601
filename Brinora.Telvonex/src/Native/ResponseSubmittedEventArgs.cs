/*
 * Arguments of ResponseSubmittedEventHandler (a link or button in a notification bubble chosen).
 */
using System;

namespace Brinora.Telvonex.Native
{
	public class ResponseSubmittedEventArgs : EventArgs
	{
	}
}
