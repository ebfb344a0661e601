/*
 * Supplies smart list entries from a FileList; any other object yields an empty array, so the list
 * shows nothing.
 */
using System.Windows.Forms;

using Brinora.Telvonex.Component._Interfaces;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Files
{
	public class VirtualFolderViewContentProvider : ISmartListContentProvider {
		public ISmartListEntry[] GetEntries( object obj ) {
			if( obj is FileList ) {
				return ((FileList) obj).ToArray();
			}else
				return new ISmartListEntry[0];
		}
	}
}
