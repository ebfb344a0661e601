/*
 * Shows one chat session as a scrolling history document above a text input box and a session
 * strip, and adds session commands to the menu. ChatSessionView subscribes to the session's entry,
 * status and nick events in its constructor. It attaches input-box and menu handlers in OnShown
 * and detaches them in OnHidden, so those handlers are live only while the view is shown. The
 * input box, smiley manager and smiley picker are static, created on first use and shared by every
 * view. The session strip comes from the component. Text sent with Return or F23 goes to the
 * request processor and is also added to the session as an outgoing ChatEntry, which prefixes and
 * colours its text by entry type.
 */
namespace Brinora.Telvonex.Component.Chat
{
  using System;
  using System.IO;
  using System.Collections;
  using Microsoft.WindowsMobile.Forms;
  using System.Windows.Forms;
  using System.Drawing;

  using Brinora.Telvonex.Util;
  using Brinora.Telvonex.Native;
  using Brinora.Telvonex.Logging;
  using Brinora.Telvonex.Core;
  using Brinora.Telvonex.Smartui;
  using Brinora.Telvonex.Component.Files;
  using Brinora.Telvonex.Component._Interfaces;

  /// <summary>
  /// One instance exists per ChatSession. Several instances cooperate through the static input box
  /// and the renderer's AlwaysDrawnDrawable, so moving between two chat views keeps the box and
  /// strip on screen.
  /// </summary>
  public class ChatSessionView : SmartView
  {
    ////////////////////////////////////////////////////
    //  Constants
    ////////////////////////////////////////////////////

    // Leave a blank after history viewer
    private const int HISTORY_VIEWER_INPUTBOX_MARGIN = 2;
    // The margin between the input box and sessions, in pixel
    private const int INPUTBOX_SESSIONS_MARGIN = 2;
    // The margin between the border to the contents of a session region, in pixel
    private const int SESSION_REGION_INNER_MARGIN = 1;

    // Some OS and device occlude the lower part of the screen, need to compensate this
    private const int SCREEN_LOWER_MARGIN_Y = 1;
    // Some OS and device occlude the left and right sides of the screen, need to compensate this
    private const int SCREEN_MARGIN_X = 0;

    ////////////////////////////////////////////////////
    //  Resources
    ////////////////////////////////////////////////////

    private static ILog Logger;
    /// <summary>
    /// Static, so every chat view edits the same box. This is why PreShown and
    /// UpdateForSessionChange reset its text and enabled state for the session being shown.
    /// </summary>
    private static ChatInputBoxWidget gInputBox;
    private static SmileyListView gSmileySelectView;
    /// <summary>
    /// First access also touches SmileyMgr, so the smiley list is loaded before the picker receives
    /// it as Input.
    /// </summary>
    public static SmileyListView SmileySelectView
    {
      get
      {
        if (gSmileySelectView == null)
        {
          gSmileySelectView = new SmileyListView();
          gSmileySelectView.Input = SmileyMgr.Smileys;
        }
        return gSmileySelectView;
      }
    }

    private static SmileyManager gSmileyManager;
    /// <summary>
    /// LoadSmileys runs once, on first access. The same manager is the history viewer's
    /// DocTagDetector and the picker's source.
    /// </summary>
    public static SmileyManager SmileyMgr
    {
      get
      {
        if (gSmileyManager == null)
        {
          gSmileyManager = new SmileyManager();
          gSmileyManager.LoadSmileys();
        }
        return gSmileyManager;
      }
    }

    public SmartRenderer Renderer
    {
      get
      {
        return SmartRenderer.INST;
      }
    }

    /// <summary>
    /// On first access the box takes SmartCanvas.Font and starts in T9 mode. OnShown sets T9 again
    /// on every show.
    /// </summary>
    private ChatInputBoxWidget InputBox
    {
      get
      {
        if (gInputBox == null)
        {
          gInputBox = new ChatInputBoxWidget();
          gInputBox.Font = SmartCanvas.Font;
          gInputBox.InputMode = InputMode.T9;
        }
        return gInputBox;
      }
    }

    ////////////////////////////////////////////////////
    //  Fields
    ////////////////////////////////////////////////////
    Component fComponent;
    IChatRequestProcessor fReqProcessor;

    SmartDocControl fHistoryViewer;
    ChatSessionWidget fSessionViewer;
    KeyEventHandler fInputBoxKeyDownHandler;
    KeyEventHandler fInputBoxKeyUpHandler;
    SmartEventHandler fMenuIndShown;
    SmartEventHandler fMenuIndHidden;

    SmartEventHandler fPostMenuHiddenHandler;

    ChatSession fSession;
    SmartCommand fCmdCloseAll;
    SmartCommand fCmdClose;
    SmartCommand fCmdSmiley;
    SmartCommand fCmdSendSnapshot;
    SmartCommand fCmdSendFile;

    bool fIsSelectingSmiley = false;

    ////////////////////////////////////////////////////
    //  Constructor
    ////////////////////////////////////////////////////

    public ChatSessionView(Component component, ChatSession session)
      : base(session.DisplayName, session.Icon)
    {
      // The static Logger is reassigned each time a view is constructed.
      Logger = LogManager.GetLogger(typeof(ChatSessionView));
      fSession = session;
      fComponent = component;
      // The processor is fetched once, for the session's account, and every later send from this
      // view goes through it.
      fReqProcessor = fComponent.GetProcessor(fSession.Account);

      fHistoryViewer = new SmartDocControl(this);
      fHistoryViewer.ShowFrame = false;
      // The strip belongs to the component and is shared, not created per view.
      fSessionViewer = fComponent.SessionViewer;

      // The history viewer renders the session itself as its document, and the smiley manager
      // detects smiley tags inside it.
      fHistoryViewer.Input = fSession;
      fHistoryViewer.DocTagDetector = SmileyMgr;

      // These session subscriptions are made once, at construction. The input-box and menu
      // handlers are attached in OnShown instead.
      fSession.ChatEntryChanged += new ChatSessionEventHandler(OnNewChatEntryRecved);
      fSession.StatusChanged += new ChatSessionEventHandler(OnStatusChanged);
      fSession.NickChanged += new ChatSessionEventHandler(OnNickChanged);

      // The delegates are kept in fields so that OnHidden can remove the same instances with -=.
      fInputBoxKeyDownHandler = new KeyEventHandler(OnInputBoxKeyDown);
      fInputBoxKeyUpHandler = new KeyEventHandler(OnInputBoxKeyUp);

      // Each command's Listener is this view, so choosing it from the menu arrives in
      // CommandFired.
      fCmdClose = new SmartCommand(StringResources.INST.Get("END_CHAT"));
      fCmdClose.Listener = this;

      fCmdSmiley = new SmartCommand(StringResources.INST.Get("SMILEY"));
      fCmdSmiley.Listener = this;

      fCmdCloseAll = new SmartCommand(StringResources.INST.Get("END_ALL_CHAT"));
      fCmdCloseAll.Listener = this;

      fCmdSendSnapshot = new SmartCommand(StringResources.INST.Get("SEND_SNAPSHOT"));
      fCmdSendSnapshot.Listener = this;

      fCmdSendFile = new SmartCommand(StringResources.INST.Get("SEND_FILE"));
      fCmdSendFile.Listener = this;

      fPostMenuHiddenHandler = new SmartEventHandler(PostMenuHidden);
      fMenuIndShown = new SmartEventHandler(OnMenuIndShown);
      fMenuIndHidden = new SmartEventHandler(OnMenuIndHidden);
      TitleTextWrap = false;
    }

    ////////////////////////////////////////////////////
    //  File request dlg handlers
    ////////////////////////////////////////////////////

    private bool OnFileSelected(string fileID, string fileName, int fileSize, FileSelectedType fileType)
    {
      // A REMOTE selection is sent directly by its ID. Any other selection is passed to
      // DoUploadFile with the ".chat" folder, and OnUploadFinish sends the same file request for
      // an uploaded file.
      if (fileType == FileSelectedType.REMOTE)
        fComponent.RequestSendFile(fSession, fileID, fileName, fileSize);
      else
        fComponent.FilesComponent.DoUploadFile(fileID, fileName, fileSize, ".chat", "", FolderSelectedType.MOSPACE);
      return true;
    }

    public void OnUploadFinish(string fileID, string fileName, int fileSize)
    {
      fComponent.RequestSendFile(fSession, fileID, fileName, fileSize);
    }

    private void TakePictureAndSend()
    {
      try
      {
        // The using block disposes the camera dialog even when reading or sending throws.
        using (CameraCaptureDialog dialog = new CameraCaptureDialog())
        {
        dialog.Owner = null;
        dialog.InitialDirectory = @"\My Documents\Telvonex images";
        // The name is the current time as yyyyMMddHHmmss plus ".jpg", formatted with the invariant
        // culture so the digits do not depend on locale settings.
        dialog.DefaultFileName = DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture) + ".jpg";
        dialog.Title = "Captured by Telvonex";
        dialog.Resolution = new Size(160, 120);
        dialog.Mode = CameraCaptureMode.Still;

        byte[] imageData;
        if (dialog.ShowDialog() == DialogResult.OK)
        {
          // ReadImageData may yield null, and then nothing is sent.
          imageData = IOUtils.ReadImageData(dialog.FileName);
          if (imageData != null)
            fComponent.RequestSendSnapshot(fSession, imageData);
        }
        }
      }
      catch (System.Exception)
      {
        // Any exception raised while capturing, reading or sending shows this same
        // camera-unavailable message.
        SmartMsgBox.Info(StringResources.INST.Get("CAN_NOT_ACCESS_THE_CAMERA")).Show();
      }
    }

    ////////////////////////////////////////////////////
    //  Cmd handlers
    ////////////////////////////////////////////////////

    public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
    {
      // The base class gets the first chance, and a command it handles is not processed again
      // here.
      base.CommandFired(command, e);
      if (e.Handled)
        return;

      // Smiley, snapshot and file commands act only while the session is ONLINE, but each is
      // marked handled either way.
      if (command == fCmdSmiley)
      {
        if (fSession.Status == SessionStatus.ONLINE)
        {
          SmileySelectView.ShowWithCallback(new SmileySelectedCallback(OnSmileySelected));
          // The flag tells PreShown, when this view returns from the picker, to keep the text that
          // now holds the inserted smiley instead of clearing it.
          fIsSelectingSmiley = true;
        }
        e.Handled = true;
      }
      else if (command == fCmdSendSnapshot)
      {
        if (fSession.Status == SessionStatus.ONLINE)
        {
          TakePictureAndSend();
        }
        e.Handled = true;
      }
      else if (command == fCmdSendFile)
      {
        if (fSession.Status == SessionStatus.ONLINE)
        {
          // the Files component may be absent from this build
          if (fComponent.FilesComponent == null)
            SmartMsgBox.Info(StringResources.INST.Get("FILES_NOT_AVAILABLE")).Show();
          else
            fComponent.FilesComponent.SelectFile(new FileSelectedHandler(OnFileSelected));
        }
        e.Handled = true;
      }
      else if (command == fCmdClose)
      {
        Renderer.Invalidate();
        // The index is read before CloseSession so a neighbour can be chosen afterwards. If the
        // closed session was at index 3, the session now at index 2 is opened. If it was at 0, or
        // IndexOf gave -1, the session at index 0 is opened when any remain.
        int closingSessionIndex = fComponent.SessionMgr.Sessions.IndexOf(fSession);
        fComponent.CloseSession(fSession);

        // With no sessions left there is nothing to show, so the view switches back.
        if (!fComponent.HasSession)
        {
          SwitchBack();
        }
        else
        {
          if (closingSessionIndex > 0)
          {
            fComponent.OpenSession(fComponent.SessionMgr.SessionAt(closingSessionIndex - 1));
          }
          else
          {
            if (fComponent.SessionMgr.Count > 0)
              fComponent.OpenSession(fComponent.SessionMgr.SessionAt(0));                        
          }
        }
        e.Handled = true;
      }
      else if (command == fCmdCloseAll)
      {
        fComponent.CloseAllSession();
        SwitchBack();
        e.Handled = true;
      }
    }

    /// <summary>
    /// Smiley is offered only when ONLINE, and snapshot and file only for a MoChatAccount. Both
    /// close commands are always offered.
    /// </summary>
    protected override void ContributeMenuCmd(ArrayList cmds)
    {
      base.ContributeMenuCmd(cmds);
      if (fSession.Status == SessionStatus.ONLINE)
      {
        cmds.Add(fCmdSmiley);
        if (fSession.Account is Brinora.Telvonex.Component.MoChat.MoChatAccount)
        {
          cmds.Add(fCmdSendSnapshot);
          cmds.Add(fCmdSendFile);
        }
      }
      cmds.Add(fCmdClose);
      cmds.Add(fCmdCloseAll);
    }

    protected internal override int WidgetWidth
    {
      get
      {
        return ContentRegion.Width;
      }
    }

    protected internal override bool AllowSIP
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// The input panel stays up when the view is hidden. PostHidden hides it only when the next
    /// canvas is not a chat view.
    /// </summary>
    protected override bool ToHideInputPanelOnHidden
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// The history viewer is refreshed along with the view.
    /// </summary>
    protected override void DoUpdate()
    {
      base.DoUpdate();
      fHistoryViewer.Update();
      fHistoryViewer.DoUpdate();
    }

    /// <summary>
    /// Deactivates the session and detaches what OnShown attached, so a hidden view stops reacting
    /// to menu and input-box events.
    /// </summary>
    protected internal override void OnHidden()
    {
      base.OnHidden();
      fSession.Deactivate();
      Renderer.Menu.PostMenuHidden -= fPostMenuHiddenHandler;
      Renderer.Menu.IndicatorShown -= fPostMenuHiddenHandler;
      Renderer.Menu.IndicatorShown -= fMenuIndShown;
      Renderer.Menu.IndicatorHidden -= fMenuIndHidden;

      InputBox.KeyDown -= fInputBoxKeyDownHandler;
      InputBox.KeyUp -= fInputBoxKeyUpHandler;
    }

    protected internal override void PostHidden(SmartCanvas canvasToShow)
    {
      // When one chat view replaces another, the box, input panel and strip stay in place. Only
      // leaving for a different kind of canvas removes them.
      if (!(canvasToShow is ChatSessionView))
      {
        HideInputBox();
        Renderer.HideInputPanel();

        Renderer.AlwaysDrawnDrawable = null;
      }
    }

    protected override bool PreSwitchBack()
    {
      // A session with no entries is closed on leaving.
      if (fSession.NumOfEntries == 0)
      {
        fComponent.CloseSession(fSession);
      }
      return base.PreSwitchBack();
    }

    protected internal override void PreShown(SmartCanvas canvasToConceal)
    {
      // On return from the smiley picker the text and caret are kept and only the box's enabled
      // state and focus are restored.
      if (fIsSelectingSmiley)
      {
        InputBox.SelectionStart = InputBox.SelectionStart;
        fIsSelectingSmiley = false;
        InputBox.Enabled = true;
        InputBox.Focus();
      }
      else
      {
        // Coming from another chat view, the shared box is cleared so text typed in one session
        // does not carry into another.
        if (canvasToConceal is ChatSessionView)
          InputBox.Text = String.Empty;

        if (fSession.Status == SessionStatus.ONLINE)
        {
          InputBox.Enabled = true;
          InputBox.Text = String.Empty;

          
          InputBox.Focus();
        }
        else
        {
          // Offline text depends on whether the account itself or only the connection is offline,
          // and the box is disabled so it cannot be edited.
          if (fSession.Account.IsOffline)
            InputBox.Text = StringResources.INST.Get("ACCNT_OFFLINE");
          else
            InputBox.Text = StringResources.INST.Get("CNCT_OFFLINE");
          InputBox.Enabled = false;
        }
      }
    }

    /// <summary>
    /// Marks the component active and activates the session before the handlers are attached.
    /// </summary>
    protected internal override void OnShown()
    {
      base.OnShown();
      MoApp.INST.ComponentManager.AcitveComponent = fComponent;

      fSession.Activate();
      // If the strip is not yet the always-drawn drawable, the previous canvas was not a chat
      // view, so the strip is installed and the box is added to the renderer. Otherwise both are
      // already present and only focus is needed.
      if (Renderer.AlwaysDrawnDrawable != fSessionViewer)
      {
        Renderer.AlwaysDrawnDrawable = fSessionViewer;        
        PopInputBox();
      }
      else
      {
        InputBox.Focus();
      }
      
      InputBox.InputMode = InputMode.T9;
      Renderer.Menu.PostMenuHidden += fPostMenuHiddenHandler;
      Renderer.Menu.IndicatorShown += fMenuIndShown;
      Renderer.Menu.IndicatorHidden += fMenuIndHidden;

      InputBox.KeyDown += fInputBoxKeyDownHandler;
      InputBox.KeyUp += fInputBoxKeyUpHandler;
    }

    private void PostMenuHidden(Object sender, SmartEventArgs args)
    {
      // After the menu closes, focus returns to the box if this view is still visible.
      if (InputBox != null && Visible)
        InputBox.Focus();
    }

    private void OnMenuIndShown(Object sender, SmartEventArgs args)
    {
      // While the menu indicator is shown, the strip shrinks to the part of the footer it does not
      // cover. OnMenuIndHidden restores the full content width.
      fSessionViewer.X = Renderer.Menu.NonOccludedFooterRegion.X;
      fSessionViewer.Width = Renderer.Menu.NonOccludedFooterRegion.Width;
    }

    private void OnMenuIndHidden(Object sender, SmartEventArgs args)
    {
      fSessionViewer.Width = ContentRegion.Width;
      fSessionViewer.X = ContentRegion.X;
    }

    ////////////////////////////////////////////////////
    //  Session view manipulation
    ////////////////////////////////////////////////////

    private void OnNickChanged(ChatSession session)
    {
      // The title follows the session's display name.
      Title = fSession.DisplayName;

      Invalidate();
    }

    private void OnStatusChanged(ChatSession session)
    {
      UpdateForSessionChange();
      UpdateMenu();
    }

    /// <summary>
    /// Wraps a view so that an EventHandler can be handed to Renderer.Invoke. TaskFunc re-enters
    /// UpdateForSessionChange through that call.
    /// </summary>
    private class UpdateForSessionChangeTask
    { 
      private ChatSessionView fView;
      internal EventHandler EventHandler;
      
      public UpdateForSessionChangeTask(ChatSessionView view)
      {
        fView = view;
        EventHandler = new EventHandler(TaskFunc);
      }

      private void TaskFunc(Object sender, System.EventArgs args)
      {
        fView.UpdateForSessionChange();
      }
    }

    private void UpdateForSessionChange()
    {
      // Called off the renderer's thread, the method queues itself through Renderer.Invoke and
      // does nothing further in this call.
      if (InvokeNeeded)
      {
        Renderer.Invoke(new UpdateForSessionChangeTask(this).EventHandler);
      }
      else
      {
        // Only the active session may change the shared box. Any status other than OFFLINE enables
        // and clears it.
        if (fSession.IsActive)
        {  //alter settings
          if (fSession.Status == SessionStatus.OFFLINE)
          {
            InputBox.Enabled = false;
            InputBox.Text = StringResources.INST.Get("CNCT_OFFLINE");
          }
          else
          {
            InputBox.Enabled = true;
            InputBox.Text = String.Empty;
            InputBox.Focus();
          }
        }
        // The header icon and repaint are updated whether or not the session is active.
        HeaderImage = fSession.Icon;

        Invalidate();
      }
    }

    private bool OnSmileySelected(Smiley selected)
    {
      // The tag goes in at the caret, and the caret moves past it. With the caret at 5 and a
      // two-character tag, the text is inserted at 5 and the caret ends at 7.
      int curPos = InputBox.SelectionStart;
      InputBox.Text = InputBox.Text.Insert(curPos, selected.Tag);
      InputBox.SelectionStart = curPos + selected.Tag.Length;
      InputBox.ScrollToCaret();
      return true;
    }

    private void OnNewChatEntryRecved(ChatSession session)
    {
      // A new entry refreshes the document and scrolls it to the bottom, and the canvas is
      // repainted only while a chat view is on top.
      fHistoryViewer.Update();
      fHistoryViewer.ScrollToBottom();            
      HeaderImage = fSession.Icon;

      if (Renderer.TopCanvas is ChatSessionView)
      {
        Renderer.InvalidateCanvas();
      }
    }

    private void PopInputBox()
    {
      // Adds the shared box to the renderer as a widget; HideInputBox removes it and gives focus
      // back to the renderer.
      Renderer.AddWidget(InputBox);
      InputBox.Focus();      
    }

    private void HideInputBox()
    {
      Renderer.RemoveWidget(InputBox);
      Renderer.Focus();
    }

    ////////////////////////////////////////////////////
    //  GUI Building
    ////////////////////////////////////////////////////

    protected override void CalcRegions(SmartGraphics g)
    {
      // Layout is built bottom-up. With a content Y of 20 and height of 200, an _IND image 16 high
      // and an input box 24 high, the strip is 18 high at Y 201. The box sits at Y 175, and the
      // history spans 155 pixels from Y 20 down to 175.
      base.CalcRegions(g);

      // The strip is two pixels taller than the _IND image.
      fSessionViewer.Height = ImageResources.INST.Get("_IND").Height + 2;

      if (!Renderer.Menu.IndicatorVisible)
      {
        fSessionViewer.Width = ContentRegion.Width;
        fSessionViewer.X = ContentRegion.X;
      }
      else
      {
        fSessionViewer.X = Renderer.Menu.NonOccludedFooterRegion.X;
        fSessionViewer.Width = Renderer.Menu.NonOccludedFooterRegion.Width;
      }

      fSessionViewer.Y = ContentRegion.Y + ContentRegion.Height - fSessionViewer.Height - 1;

      InputBox.Width = ContentRegion.Width;
      InputBox.X = ContentRegion.X;
      InputBox.Y = fSessionViewer.Y - InputBox.Height - INPUTBOX_SESSIONS_MARGIN;

      fHistoryViewer.Height = ContentRegion.Height - fSessionViewer.Height - 2 - InputBox.Height - 1;
      fHistoryViewer.Width = ContentRegion.Width;
      fHistoryViewer.X = ContentRegion.X;
      fHistoryViewer.Y = ContentRegion.Y;
    }

    protected override void PaintContent(SmartGraphics g, Rectangle clipRect)
    {
      // The history is painted only when it intersects the clip rectangle.
      if (clipRect.IntersectsWith(fHistoryViewer.RectangleToRenderer))
        fHistoryViewer.DoPaint(g, clipRect);

      // Painting while unread messages exist activates the session again.
      if (fSession.HasUnreadMsg)
        fSession.Activate();
    }

    ////////////////////////////////////////////////////
    //  User logic
    ////////////////////////////////////////////////////

    protected override void OnRendererVisibleRgnChanged(SmartRendererVisibleRgnChangedEventArgs e)
    {
      base.OnRendererVisibleRgnChanged(e);
      // After the renderer's visible region changes, the history scrolls back to its latest entry.
      fHistoryViewer.ScrollToBottom();
    }

    protected override bool ShowHeader
    {
      get
      {
        return true;
      }
    }

    protected override Color HeaderForeColor
    {
      get
      {
        return ColorScheme.ListViewHeaderFore;
      }
    }

    protected override Color HeaderBackColor
    {
      get
      {
        // An offline session's header uses ListViewEmptyFore as its background.
        if (fSession.Status == SessionStatus.ONLINE)
          return ColorScheme.ListViewHeaderBack;
        else
          return ColorScheme.ListViewEmptyFore;
      }
    }

    ////////////////////////////////////////////////////
    //  Event handlers
    ////////////////////////////////////////////////////
    protected internal override void OnKeyDown(Object sender, KeyEventArgs e)
    {
      try
      {
        // Keys the base class does not handle are marked handled here, including ones this method
        // does nothing with. Exceptions are logged and swallowed.
        base.OnKeyDown(sender, e);

        if (e.Handled)
          return;

        // Up and Down scroll the history. Right and Left cycle to the next or previous session
        // only when more than one exists.
        if (e.KeyCode == Keys.Up ||
            e.KeyCode == Keys.Down)
        {
          fHistoryViewer.OnKeyDown(sender, e);
        }
        else if (e.KeyCode == Keys.Right)
        {
          if (fComponent.NumOfSessions > 1)
          {
            fComponent.OpenNextSession(fSession);
          }
        }
        else if (e.KeyCode == Keys.Left)
        {
          if (fComponent.NumOfSessions > 1)
          {
            fComponent.OpenPrevSession(fSession);

          }
        }
        e.Handled = true;
      }
      catch (Exception ex)
      {
        if (Logger.IsErrorEnabled) Logger.Error("ChatSessionView OnKeyDown", ex);
      }
    }

    protected internal override void OnKeyUp(Object sender, KeyEventArgs e)
    {
      base.OnKeyUp(sender, e);

      if (e.Handled)
        return;

      // Key-ups the base does not handle go to the history viewer, to match key-downs.
      fHistoryViewer.OnKeyUp(sender, e);
    }

    private void OnInputBoxKeyDown(Object sender, KeyEventArgs args)
    {
      try
      {
        // Return or F23 sends the text. Text that is empty or only whitespace is not sent but
        // still consumes the key.
        if (args.KeyCode == Keys.Return ||
            args.KeyCode == Keys.F23)
        {
          string msg = InputBox.Text;
          if (msg.Trim().Length != 0)
          {
            // The message goes to the processor first and is then added locally as an outgoing
            // entry, and the box is cleared only after both.
            fReqProcessor.SendChatMsg(fSession, Brinora.Telvonex.Component.MoChat.ChatMsgType.TEXT, msg);
            fSession.AddChatEntry(new ChatEntry(msg, ChatEntryType.OUTGOING));
            InputBox.Text = string.Empty;
            fHistoryViewer.Invalidate();
          }
          args.Handled = true;
        }
        else
        {
          // Other keys reach the renderer only when the box is empty or the key is F1 or F2. While
          // text is typed, keys such as arrows stay in the box.
          if (InputBox.Text.Length == 0 || args.KeyCode == Keys.F1 || args.KeyCode == Keys.F2)
          {
            Renderer.OnKeyDownFired(sender, args);

          }
        }
      }
      catch (Exception ex)
      {
        if (Logger.IsErrorEnabled)
        {
          Logger.Error("OnInputBoxKeyDown", ex);
        }
      }
    }

    private void OnInputBoxKeyUp(Object sender, KeyEventArgs args)
    {
      // Mirrors the key-down rule, and skips key-ups already handled.
      if (!args.Handled && (InputBox.Text.Length == 0 || args.KeyCode == Keys.F1 || args.KeyCode == Keys.F2))
      {
        Renderer.OnKeyUpFired(sender, args);
      }
    }

    ////////////////////////////////////////////////////
    //  Pen event handlers
    ////////////////////////////////////////////////////

    protected internal override void OnMouseDown(Object sender, MouseEventArgs e)
    {
      base.OnMouseDown(sender, e);

      // Pen events go to the history viewer if they fall in its mouse region, otherwise to the
      // strip if they fall inside it. Events anywhere else reach only the base.
      if (fHistoryViewer.EffectiveMouseEventRgn.Contains(e.X, e.Y))
      {
        fHistoryViewer.OnMouseDown(sender, e);
      }
      else if (fSessionViewer.RectangleToRenderer.Contains(e.X, e.Y))
      {
        fSessionViewer.OnMouseDown(sender, e);
      }
    }

    protected internal override void OnMouseUp(Object sender, MouseEventArgs e)
    {
      base.OnMouseUp(sender, e);

      if (fHistoryViewer.EffectiveMouseEventRgn.Contains(e.X, e.Y))
      {
        fHistoryViewer.OnMouseUp(sender, e);
      }
      else if (fSessionViewer.RectangleToRenderer.Contains(e.X, e.Y))
      {
        fSessionViewer.OnMouseUp(sender, e);
      }
    }

    protected internal override void OnMouseMove(Object sender, MouseEventArgs e)
    {
      base.OnMouseMove(sender, e);

      if (fHistoryViewer.EffectiveMouseEventRgn.Contains(e.X, e.Y))
      {
        fHistoryViewer.OnMouseMove(sender, e);
      }
      else if (fSessionViewer.RectangleToRenderer.Contains(e.X, e.Y))
      {
        fSessionViewer.OnMouseMove(sender, e);
      }
    }

  }

  /// <summary>
  /// Holds one line of the history document, either prefixed text with a colour chosen by entry
  /// type or an image.
  /// </summary>
  public class ChatEntry : SmartDocSection
  {
    private ChatEntryType fChatEntryType;
    /// <summary>
    /// The array is indexed by the entry type's integer value, so it has to stay in step with
    /// ChatEntryType.
    /// </summary>
    public static readonly Color[] CHAT_ENTRY_FORE = new Color[] {Color.FromArgb(0x008800),
                                                                  Color.FromArgb(0xCCCCCC),
                                                                  Color.FromArgb(0x0000FF)
                                                                 };

    public ChatEntry(String content, ChatEntryType entryType)
    {
      // INCOMING text gets "> ", OUTGOING "< " and SYSTEM ". ", so "hi" received is shown as ">
      // hi". Any other type gets empty content.
      switch(entryType)
      {
        case ChatEntryType.INCOMING:
          Content = "> " + content;
          break;
        case ChatEntryType.OUTGOING:
          Content = "< " + content;
          break;
        case ChatEntryType.SYSTEM:
          Content = ". " + content;
          break;
        default:
          Content = "";
          break;
      }
      // The colour comes from CHAT_ENTRY_FORE at the enum's integer value, and that array has
      // three entries.
      ForeColor = CHAT_ENTRY_FORE[(Int32)entryType];
      BackColor = Color.White;
      fChatEntryType = entryType;
    }

    /// <summary>
    /// An image entry is passed to the base with no prefix, and this constructor sets no colours or
    /// entry type.
    /// </summary>
    public ChatEntry(Image image)
      : base(image)
    {
    }
  }
}
