/*
 * A wait event with a name, so the system can set it by name (see Notify).
 */
using System.Threading;

namespace Brinora.Telvonex.Native
{
	public class NamedEvent : EventWaitHandle
	{
		private string fName;

		public NamedEvent(bool initialState, EventResetMode mode, string name)
			: base(initialState, (System.Threading.EventResetMode)mode, name)
		{
			fName = name;
		}

		public string Name
		{
			get { return fName; }
		}
	}
}
