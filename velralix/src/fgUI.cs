/*
 * Declares the UI enums and delegate types that menu dialogs use, plus a message box wrapper. The
 * wrapper fills a loaded dialog with text, opens it with a bloom background, and forwards each
 * dialog message to the caller's callback with a prefix attached.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using velralix;
using Microsoft.Xna.Framework.Input;

namespace velralix
{
    public delegate string TranslatedTextFromId(string str);

    public enum EFont { Large, Small, Buttons }

    public enum EBGFX { NONE, BLOOM, FADE }

    public enum FadeCancelOptions { Source, Target, Current }

    public enum ScreenState { TransitionOn, Active, TransitionOff, Hidden }

    public enum TextAlignment { Left, Right, Center }

    public delegate string GameTextsCallback(fgMenuDialog dialog, fgMenuText text, SpriteBatch sb, Vector2 pos_dlg, byte alpha);

    public delegate void LoadedCbk(object o);

    public delegate SoundEffectInstance PlaySound(string str);

    public delegate void fgMenuDialogDrawCbk(fgMenuDialog md, SpriteBatch sb, Vector2 pos, byte alpha);

    public delegate fgMenuButton fgMenuDialogFocusCbk(fgMenuDialog md, fgMenuButton wished_focus);

    public delegate bool fgUIMessageCbk(fgMenuDialog sender, string message);

    /// <summary>
    /// Every instance shares the "dlg/MsgBox" dialog that the content manager caches, and sets its
    /// text.
    /// </summary>
    public class fgMsgBox
    {
        fgMenuDialog _dialog = null;
        fgUIMessageCbk _callback = null;
        public bool IsOpen { get { return _dialog != null && _dialog.IsOpen; } }
        private string _msg_prefix = ""; // this permitts to link a dialog message to the source of the dialog

        #region public methods
        public fgMsgBox(string text, string msg_prefix)
        {
            _dialog = fgGame.Get.Content.Load<fgMenuDialog>("dlg/MsgBox");
            _dialog.SetVariable("m_msg", text);
            _dialog.LoadContent();
            _msg_prefix = msg_prefix;
        }

        public void Open(fgUIMessageCbk callback)
        {
            _callback = callback;
            // Registers its own handler with the dialog rather than the caller's, so every message
            // passes through UIMessageCbk first.
            _dialog.Open(UIMessageCbk, EBGFX.BLOOM);
        }
        #endregion

        #region private methods
        private bool UIMessageCbk(fgMenuDialog sender, string message)
        {
            // An "ok" closes the dialog before the caller sees it. The caller then receives the
            // message with the prefix in front, e.g. prefix "quit_" turns "ok" into "quit_ok".
            if (message == "ok")
                sender.Close();
            if (_callback != null)
                return _callback(sender, _msg_prefix + message);

            // With no caller callback, every message is reported as handled.
            return true;
        }
        #endregion
    }
}
