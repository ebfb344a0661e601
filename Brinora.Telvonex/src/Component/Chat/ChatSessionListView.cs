/*
 * A list view titled with the "ALL_CHATS" string that opens the selected chat session through the
 * owning component, whether the entry is clicked or the open command fires.
 */
using System.Security.Cryptography;

using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.IO;

namespace Brinora.Telvonex.Component.Chat
{
  public class ChatSessionListView : BaseSmartListView
  {
    private Component fComponent;

    public ChatSessionListView(Component component)
    {
      fComponent = component;
      Title = StringResources.INST.Get("ALL_CHATS");
    }

    protected override void OnItemClicked()
    {
      // An entry that is not a ChatSession fails the cast and gives null, so the click does
      // nothing.
      ChatSession session = SelectedEntry as ChatSession;
      if ( session != null )
      {
        fComponent.OpenSession(session);
      }
    }

    protected override bool CanOpenEntry
    {
      get
      {
        return true;
      }
    }

    protected override void OnOpenFired()
    {
      OnItemClicked();
    }
  }
}
