/*
 * Arguments of BalloonChangedEventHandler (a notification bubble shown or hidden).
 */
using System;

namespace Brinora.Telvonex.Native
{
	public class BalloonChangedEventArgs : EventArgs
	{
	}
}
