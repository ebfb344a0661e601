/*
 * A view for virtual folders that only passes its component to BaseFileListView and adds nothing
 * of its own.
 */
using Brinora.Telvonex;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Net;

namespace Brinora.Telvonex.Component.Files
{
  /// <summary>
  /// View for the virtual folders
  /// </summary>
  public class VirtualFolderListView : BaseFileListView
  {
    public VirtualFolderListView(Component component)
      : base(component)
    {
    }
  }
}
