/*
 * An editor where the user types a friend's ID and confirms with the "ADD" command.
 * NamingRule.IsValidUserName checks the name first. A valid name closes the editor, and if the
 * communicator is online the name is passed to the component's SendAddFriend, with the configured
 * host postfix added when it has no "@". Otherwise the user sees the online-only dialog, or an
 * error for an invalid name.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Net;

namespace Brinora.Telvonex.Component.MoChat
{
  public class AddMoFriendEditorView : BaseSmartEditorView
  {
    private MoChatComponent fComponent;
    private SmartTextBox fFriendNameBox;

    protected override string ConfirmCmdText 
    { 
      get { return StringResources.INST.Get("ADD"); } 
    }

    public AddMoFriendEditorView(MoChatComponent component)
      : base(StringResources.INST.Get("ADD_FRIEND"))
    {
      fComponent = component;
    }

    protected override void InitializeComponents()
    {
      SmartLabel label = new SmartLabel();
      label.Font = BoldFont;
      label.Text = StringResources.INST.Get("INPUT_MOCHAT_ID_PROMPT");
      Add(label);
      fFriendNameBox = new SmartNormalTextBox();
      fFriendNameBox.Font = Font;
      Add(fFriendNameBox);

      LayoutWidget();
    }

    protected override void OnConfirmed()
    {
      string newBuddyUser = fFriendNameBox.Text;
      if ( NamingRule.IsValidUserName(newBuddyUser) )
      {
        // CanCloseEditor is set before SwitchBack, so only a valid name closes the editor; an
        // invalid one leaves it open for correction.
        CanCloseEditor = true;
        SwitchBack();
        if ( MoApp.INST.Communicator.IsOnline )
        {
          // With a postfix of "@host", "alice" is sent as "alice@host", while "bob@other" is sent
          // unchanged.
          if ( newBuddyUser.IndexOf("@") == -1  )
          {
					  //amend the username with the host postfix
					  newBuddyUser += MoApp.INST.Setting.UserNamePosfix;
          }
          fComponent.SendAddFriend(newBuddyUser);
        }
        else
        {
          // By this point the editor has already closed, so the typed name is dropped when
          // offline.
          MoApp.INST.PopOnlineOnlyFeatureDlg();
        }
      }
      else
      {
        SmartMsgBox.Error(StringResources.INST.Get("INVALID_USER_NAME")).Show();
      }
    }
    
    /// <summary>
    /// Set the focus on the text box once it is shown
    /// </summary>
    protected internal override void OnShown()
    {
      base.OnShown();
      fFriendNameBox.Focus();
    }

    protected override bool ShowHeader
    {
      get
      {
        return true;
      }
    }
  }
}
