/*
 * Filter that receives each window message by reference before it is dispatched.
 */
using Microsoft.WindowsCE.Forms;

namespace Brinora.Telvonex.Native
{
	public interface IMessageFilter
	{
		bool PreFilterMessage(ref Message m);
	}
}
