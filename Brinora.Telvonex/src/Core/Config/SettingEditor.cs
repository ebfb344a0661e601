/*
 * Builds the general settings screen from check boxes, labels, a numeric text box and two combo
 * boxes separated by thin lines, loads them from MoApp.INST.Setting each time the screen is shown,
 * and writes them back when it is confirmed. InitializeComponents creates and adds every widget
 * before LayoutWidget runs. OnShown then fills the values and clears IsDirty, so the loaded state
 * counts as unchanged. OnConfirmed parses the idle delay first, so a non-numeric entry stops the
 * whole save with an error box. A changed language or connection type is saved and then followed
 * by a prompt whose dismissal switches back; otherwise the editor saves and switches back at once.
 */
using System;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Native;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Core.Config
{ 
    public class SettingEditor : BaseSmartEditorView
    { 
        /// <summary>
        /// Application singleton whose Setting object is both the source of every value shown here
        /// and the target of every value saved.
        /// </summary>
        private MoApp fMoApp;

        private SmartCheckBox fChkBoxAutoLogin;

        private SmartLabel fLblNotify;
        private SmartCheckBox fChkBoxSound;
        private SmartCheckBox fChkBoxVibrate;

        private SmartLabel fLblAutoStart;
        private SmartCheckBox fChkBoxAutoStart;

        private SmartLabel  fLblShowScrnSaver;
        private SmartTextBox fTxtBoxShowScrnSaver;

        private SmartCheckBox fChkBoxKillGPRS;

        private SmartLabel fLblLang;
        private SmartComboBox fCbBoxLang;

        private SmartLabel fLblConnectionType;
        private SmartComboBox fCbBoxConnectionType;
        
        /// <summary>
        /// The screen title is the localized GENERAL_SETTINGS string, looked up once when the
        /// editor is constructed.
        /// </summary>
        public SettingEditor() : base(StringResources.INST.Get("GENERAL_SETTINGS"))
        { 
            fMoApp = MoApp.INST;
        }

        /// <summary>
        /// LayoutWidget is called only after all Add calls, so it sees the full set of widgets.
        /// </summary>
        protected override void InitializeComponents()
        { 
            fChkBoxAutoLogin = new SmartCheckBox();
            fChkBoxAutoLogin.Font = SmartCanvas.Font;
            fChkBoxAutoLogin.Text = StringResources.INST.Get("AUTO_LOGIN");
            Add(fChkBoxAutoLogin);
            
            // Separator line built with the LightShadow colour and a value of 1, then given a
            // height of 3; the same three steps divide each later group.
            SmartWidget line = new SmartLineWidget(SmartDrawable.ColorScheme.LightShadow, 1);
            line.Height = 3;
            Add(line);
            
            fLblNotify = new SmartLabel();
            fLblNotify.Font = SmartCanvas.BoldFont;
            fLblNotify.Text = StringResources.INST.Get("NOTIFICATION_SETTING");
            Add(fLblNotify);

            fChkBoxSound = new SmartCheckBox();
            fChkBoxSound.Font = SmartCanvas.Font;
            fChkBoxSound.Text = StringResources.INST.Get("SOUND_NOTIFY");
            Add(fChkBoxSound);

            fChkBoxVibrate = new SmartCheckBox();
            fChkBoxVibrate.Font = SmartCanvas.Font;
            fChkBoxVibrate.Text = StringResources.INST.Get("VIBRATE_NOTIFY");
            Add(fChkBoxVibrate);

            fLblAutoStart = new SmartLabel();
            fLblAutoStart.Font = SmartCanvas.BoldFont;

            line = new SmartLineWidget(SmartDrawable.ColorScheme.LightShadow, 1);
            line.Height = 3;
            Add(line);
            
            fChkBoxAutoStart = new SmartCheckBox();
            fChkBoxAutoStart.Font = SmartCanvas.Font;
            fChkBoxAutoStart.Text = StringResources.INST.Get("AUTOSTART");
            Add(fChkBoxAutoStart);

            line = new SmartLineWidget(SmartDrawable.ColorScheme.LightShadow, 1);
            line.Height = 3;
            Add(line);

            fLblShowScrnSaver = new SmartLabel();
            fLblShowScrnSaver.Font = SmartCanvas.BoldFont;
            fLblShowScrnSaver.Text = StringResources.INST.Get("SHOW_SCRN_SAVER_AFTER");
            Add(fLblShowScrnSaver);

            fTxtBoxShowScrnSaver = new SmartNormalTextBox();
            fTxtBoxShowScrnSaver.Font = SmartCanvas.Font; 
            // Input is limited to numbers, but OnConfirmed still relies on Int32.Parse, so an
            // empty box is caught there as a FormatException.
            fTxtBoxShowScrnSaver.InputMode = InputMode.NUMBERS;
            Add(fTxtBoxShowScrnSaver);

            line = new SmartLineWidget(SmartDrawable.ColorScheme.LightShadow, 1);
            line.Height = 3;
            Add(line);

            fLblLang = new SmartLabel();
            fLblLang.Font = SmartCanvas.BoldFont;
            fLblLang.Text = StringResources.INST.Get("LANGUAGE");
            Add(fLblLang);

            fCbBoxLang = new SmartComboBox();
            fCbBoxLang.Font = SmartCanvas.Font;
            // Items are added in SUPPORTED_LANG order, so combo index i always shows the localized
            // name of SUPPORTED_LANG[i]; OnShown and OnConfirmed depend on that index match to
            // convert between the selection and the stored language code.
            for (int i = 0; i < AbstractStringResources.SUPPORTED_LANG.Length; i++)
            { 
                fCbBoxLang.AddItem(StringResources.INST.Get(AbstractStringResources.SUPPORTED_LANG[i]));
            }
            // Index 0 stays selected when OnShown finds no supported language equal to the stored
            // one.
            fCbBoxLang.SelectedIdx = 0;
            Add(fCbBoxLang);

            line = new SmartLineWidget(SmartDrawable.ColorScheme.LightShadow, 1);
            line.Height = 3;
            Add(line);

            fLblConnectionType = new SmartLabel();
            fLblConnectionType.Font = SmartCanvas.BoldFont;
            fLblConnectionType.Text = StringResources.INST.Get("CONNECTION_TYPE");
            Add(fLblConnectionType);

            fCbBoxConnectionType = new SmartComboBox();
            fCbBoxConnectionType.Font = SmartCanvas.Font;
            // These literal texts are the values compared with GetConnectionTypeFromReg and passed
            // to StoreConnectionTypeToReg, so the stored value must be one of these exact strings
            // for the selection to match.
            fCbBoxConnectionType.AddItem("Internet");
            fCbBoxConnectionType.AddItem("WAP");
            fCbBoxConnectionType.SelectedIdx = 0;
            Add(fCbBoxConnectionType);

            fChkBoxKillGPRS = new SmartCheckBox();
            fChkBoxKillGPRS.Text = StringResources.INST.Get("KILL_GPRS");
            
            LayoutWidget();
        }

        /// <summary>
        /// Runs on every showing, so edits left unconfirmed on an earlier visit are replaced by the
        /// stored settings.
        /// </summary>
        protected internal override void OnShown()
        { 
            base.OnShown();
            
            fChkBoxAutoLogin.Focus();
            fChkBoxAutoLogin.Checked = fMoApp.Setting.AutoLogin;
            fChkBoxSound.Checked = fMoApp.Setting.UseSoundNotify;
            fChkBoxVibrate.Checked = fMoApp.Setting.UseVibrateNotify;
            fChkBoxAutoStart.Checked = fMoApp.Setting.AutoStart;
            // The stored interval is shown unscaled; OnConfirmed multiplies it by 60000 only for
            // the renderer.
            fTxtBoxShowScrnSaver.Text = fMoApp.Setting.IdleInterval.ToString();

            // Linear search for the stored language code; the first match sets the selection and
            // ends the loop.
            for (int i = 0; i < AbstractStringResources.SUPPORTED_LANG.Length; i++)
            { 
                if (fMoApp.Setting.Language == AbstractStringResources.SUPPORTED_LANG[i])
                { 
                    fCbBoxLang.SelectedIdx = i;
                    break;
                }
            }
            
            fCbBoxConnectionType.SelectedItem = fMoApp.Setting.GetConnectionTypeFromReg();
            fChkBoxKillGPRS.Checked = fMoApp.Setting.KillGPRSWhenLogout;

            // Cleared only after every widget holds its loaded value, so the freshly shown screen
            // starts as unchanged.
            IsDirty = false;
        }
        
        /// <summary>
        /// Saves every field, but only when the idle delay text parses as an integer; otherwise no
        /// setting is changed and an error box is shown.
        /// </summary>
        protected override void OnConfirmed()
        {
            try
            { 
                IsDirty = false;
                
                // Parsed before any other assignment, so a FormatException or OverflowException
                // skips them all. The renderer gets the value times 60000, for example an entry of
                // 5 gives 300000; a negative entry counts as -1, as the setting stores it.
                int idleInterval = Int32.Parse(fTxtBoxShowScrnSaver.Text);
                Renderer.IdleInterval = checked(Math.Max(idleInterval, -1) * 60000);
                fMoApp.Setting.IdleInterval = idleInterval;

                fMoApp.Setting.AutoLogin = fChkBoxAutoLogin.Checked;
                fMoApp.Setting.UseSoundNotify = fChkBoxSound.Checked;
                fMoApp.Setting.UseVibrateNotify = fChkBoxVibrate.Checked;
                fMoApp.Setting.AutoStart = fChkBoxAutoStart.Checked;
                fMoApp.Setting.KillGPRSWhenLogout = fChkBoxKillGPRS.Checked;

                // The language is compared by code at the selected index and the connection type
                // by the selected item text; a change in either one takes the prompt path.
                if (fMoApp.Setting.Language != AbstractStringResources.SUPPORTED_LANG[fCbBoxLang.SelectedIdx] ||
                    fMoApp.Setting.GetConnectionTypeFromReg() != (string)fCbBoxConnectionType.SelectedItem)
                { 
                    SmartMsgBox msgBox = SmartMsgBox.Info(StringResources.INST.Get("LANG_CHANGE_PROMPT"));
                    msgBox.GotResult += new SmartMsgBoxEventHandler(OnLangChangedMsgBoxGotResult);

                    // Both values are persisted before the prompt is shown, so they are saved
                    // whatever the user then does with it; the result handler only switches back.
                    fMoApp.Setting.Language = AbstractStringResources.SUPPORTED_LANG[fCbBoxLang.SelectedIdx];
                    fMoApp.Setting.SaveToRegistry();
                    fMoApp.Setting.StoreConnectionTypeToReg((string)fCbBoxConnectionType.SelectedItem);

                    msgBox.Show();
                }
                else
                { 
                    // Nothing that takes the prompt path has changed, so the settings are saved
                    // and the previous screen returns without a prompt.
                    fMoApp.Setting.SaveToRegistry();
                    SwitchBack();
                }   
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            { 
                // The error text joins the NUMERIC_ONLY message and the idle delay label,
                // separated by a space, and the editor stays open.
                SmartMsgBox.Error(StringResources.INST.Get("NUMERIC_ONLY") + " " + StringResources.INST.Get("SHOW_SCRN_SAVER_AFTER")).Show();
            }
        }
 
        /// <summary>
        /// Runs when the language change prompt returns a result, whatever that result is; saving
        /// has already happened by then.
        /// </summary>
        private void OnLangChangedMsgBoxGotResult(SmartMsgBox msgBox)
        { 
            SwitchBack();
        }
 
        /// <summary>
        /// Always true, so this editor is drawn with its header.
        /// </summary>
        protected override bool ShowHeader
        {
            get { return true;}
        }
    }
}
