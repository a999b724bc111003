/*
 * Runs a menu dialog: a list of text items (images, buttons, text inputs) that opens and closes
 * through fgInterface and turns mouse hover and the A/B/X/Y buttons into string messages for a
 * callback. Open stores the callback, sorts the items, gives the first text input focus, fills
 * texts from Variables, resets focus state and then registers with the interface. Each Update
 * picks the hovered enabled button, lets FocusCallback override that choice, updates the items,
 * forwards the first item message, then handles the face buttons. Every message goes out through
 * _SendMsg. LoadContent must run before Draw for the background to appear.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace velralix
{
    public class fgMenuDialog
    {
        /// <summary>
        /// Set only by LoadContent; Draw skips the background while this is null.
        /// </summary>
        private Texture2D _bg_texture = null;
        /// <summary>
        /// Callback given to Open; while it is null, _SendMsg sends nothing.
        /// </summary>
        private fgUIMessageCbk _msg_cbk = null;
        private bool _b_open = false;
        /// <summary>
        /// Button chosen by the last Update: the hovered one, or whatever FocusCallback returned.
        /// Pressing A sends its MessageConfirm.
        /// </summary>
        private fgMenuButton _focused_button;
        /// <summary>
        /// Previous focused button, kept when focus moves. Open and Close both clear it.
        /// </summary>
        private fgMenuButton _last_focused_button;
        private fgTextInput _focused_text_input;
        /// <summary>
        /// Seconds since the focused button last changed. Open and every focus change reset it to
        /// 0.
        /// </summary>
        private float _time_since_last_focus_change = 0;
        /// <summary>
        /// Request flag set by ChangeTextInputFocus(). The next Update acts on it before scanning
        /// the mouse.
        /// </summary>
        private bool _b_change_focus = false;

        public string Name = "";
        public string BackgroundTextureName = "";

        /// <summary>
        /// Name/value pairs passed to each item's GenerateText. Filled by SetVariable.
        /// </summary>
        private List<fgTextVariables> _variables = new List<fgTextVariables>();
        [Microsoft.Xna.Framework.Content.ContentSerializerIgnore]
        public List<fgTextVariables> Variables { get { return _variables; } }

        public List<fgMenuText> Items = new List<fgMenuText>();
        /// <summary>
        /// Sent on A only when no button has focus and no item sent a message in the same frame.
        /// The B message is sent on every B press.
        /// </summary>
        public string GlobalAMessage = "";
        public string GlobalBMessage = "";
        /// <summary>
        /// Optional in content and empty by default. _SendMsg never sends an empty message, so X
        /// and Y do nothing unless these are set.
        /// </summary>
        [Microsoft.Xna.Framework.Content.ContentSerializer(Optional = true)]
        public string GlobalXMessage = "";
        [Microsoft.Xna.Framework.Content.ContentSerializer(Optional = true)]
        public string GlobalYMessage = "";

        [Microsoft.Xna.Framework.Content.ContentSerializer(Optional = true)]
        public bool Transition = true;

        [Microsoft.Xna.Framework.Content.ContentSerializerIgnore]
        public bool IsOpen { get { return _b_open; } }
        [Microsoft.Xna.Framework.Content.ContentSerializerIgnore]
        public fgMenuDialogDrawCbk DrawCallback { get; set; }
        [Microsoft.Xna.Framework.Content.ContentSerializerIgnore]
        public fgMenuDialogFocusCbk FocusCallback { get; set; }

        [Microsoft.Xna.Framework.Content.ContentSerializerIgnore]
        public fgMenuButton FocusedButton
        {
            get 
            {
                return _focused_button;
            }
        }
        [Microsoft.Xna.Framework.Content.ContentSerializerIgnore]
        public fgMenuButton LastFocusedButton 
        {
            get 
            {
                return _last_focused_button;
            }
        }

        public float TimeSinceLastFocusChange 
        {
            get { return _time_since_last_focus_change; }
        }
        /// <summary>
        /// Cleared by LoadContent when any two buttons share the same Y position, meaning some row
        /// holds more than one button.
        /// </summary>
        private bool _b_allow_up_down_loop = true;

        /// <summary>
        /// Leaves Name empty and registers the dialog in fgInterface.Get.Dialogs when an interface
        /// exists.
        /// </summary>
        public fgMenuDialog()
        {
            Name = "";
            if (fgInterface.Get != null)
            {
                fgInterface.Get.Dialogs.Add(this);
            }
        }
        /// <summary>
        /// Focuses the first button whose MessageConfirm matches, or null if none does. The next
        /// Update replaces this with the hovered button (null when nothing is hovered), unless
        /// FocusCallback returns it again.
        /// </summary>
        public void SetFocusedButton(string btn_message)
        {
            _focused_button = FindButtonByMessage(btn_message);
        }
        /// <summary>
        /// Only items whose exact type is fgMenuText are copied. Buttons, images, inputs and other
        /// subclasses are shared by reference with src. This constructor does not register the copy
        /// in fgInterface, and it does not copy Variables or Transition.
        /// </summary>
        public fgMenuDialog(fgMenuDialog src)
        {
            this.Name = src.Name;
            this.BackgroundTextureName = src.BackgroundTextureName;

            for (int i = 0; i < src.Items.Count; i++)
            {
                if (src.Items[i].GetType() == typeof(fgMenuText))
                {
                    Items.Add(new fgMenuText(src.Items[i]));
                }
                else
                {
                    Items.Add(src.Items[i]);
                }
            }

            this.DrawCallback = src.DrawCallback;
            this.FocusCallback = src.FocusCallback;
            this.GlobalAMessage = src.GlobalAMessage;
            this.GlobalBMessage = src.GlobalBMessage;
            this.GlobalXMessage = src.GlobalXMessage;
            this.GlobalYMessage = src.GlobalYMessage;
        }
        /// <summary>
        /// Same as the default constructor, but sets the name before registering.
        /// </summary>
        public fgMenuDialog(string name)
        {
            Name = name;
            if (fgInterface.Get != null)
            {
                fgInterface.Get.Dialogs.Add(this);
            }
        }
        /// <summary>
        /// Removes the dialog from the interface list when an interface exists.
        /// </summary>
        ~fgMenuDialog()
        {
            if (fgInterface.Get != null)
            {
                fgInterface.Get.Dialogs.Remove(this);
            }
        }

        /// <summary>
        /// Tries BackgroundTextureName as given, then with a "dlg/" prefix. The texture stays null
        /// if neither loads. Then each button loads its content and is compared with every later
        /// item.
        /// </summary>
        public void LoadContent()
        {
            if (BackgroundTextureName != null && BackgroundTextureName != "")
            {
                _bg_texture = fgGame.Get.TryLoadContent<Texture2D>(BackgroundTextureName);
                if (_bg_texture == null)
                {
                    _bg_texture = fgGame.Get.TryLoadContent<Texture2D>("dlg/" + BackgroundTextureName);
                }
            }

            for (int i = 0; i < Items.Count; i++)
            {
                fgMenuButton btn = Items[i] as fgMenuButton;
                if (btn != null)
                {
                    btn.LoadContent();
                    for (int j = i+1; j < Items.Count; j++)
                    {
                        fgMenuButton btn2 = Items[j] as fgMenuButton;
                        // For example, two buttons both at Y = 200 clear the flag, whatever their
                        // X positions.
                        if (btn2 != null && btn.Pos.Y == btn2.Pos.Y)
                        {
                            _b_allow_up_down_loop = false;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Sort order: images come before every other item. Two buttons are ordered top to bottom,
        /// then left to right. Any other pair counts as equal, and List.Sort is not stable, so
        /// equal items may swap places. Example: a button at (100,50) sorts before one at (40,80)
        /// because 50 &lt; 80.
        /// </summary>
        private static int ComparefgMenuTexts(fgMenuText t1, fgMenuText t2)
        {
            if (t1 == t2)
            {
                return 0;
            }
            if (t1 is fgMenuImage && !(t2 is fgMenuImage))
            {
                return -1;
            }
            if (!(t1 is fgMenuImage) && t2 is fgMenuImage)
            {
                return 1;
            }
            if ((t1 is fgMenuButton) && (t2 is fgMenuButton))
            {
                if (t1.Pos.Y > t2.Pos.Y)
                {
                    return 1;
                }
                if (t1.Pos.Y < t2.Pos.Y)
                {
                    return -1;
                }
                if (t1.Pos.X > t2.Pos.X)
                {
                    return 1;
                }
                if (t1.Pos.X < t2.Pos.X)
                {
                    return -1;
                }
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Opens with the BLOOM background effect.
        /// </summary>
        public void Open(fgUIMessageCbk callback)
        {
            Open(callback, EBGFX.BLOOM);
        }

        public void Open(fgUIMessageCbk callback, EBGFX ebgfx)
        {
            fgLogger.Log("OpenDialog " + Name);

            _msg_cbk = callback;
            _b_open = true;
            // Sorting runs on every Open, so after the first open the Items order follows the
            // comparison. That order decides hover priority and the text input cycling order.
            Items.Sort(ComparefgMenuTexts);
            bool b_focus_just_set = false;
            for (int i = 0; i < Items.Count; i++)
            {
                fgTextInput input = Items[i] as fgTextInput;
                if (input != null)
                {
                    input.Open(this);
                    // Every input is opened with this dialog, but only the first input in sorted
                    // order gets focus.
                    if (!b_focus_just_set)
                    {
                        input.SetFocus(true);
                        b_focus_just_set = true;
                    }
                }
            }

            // Texts are built from the current Variables. SetVariable calls made after Open take
            // effect only after GenerateTexts or GenerateSingleText runs again.
            GenerateTexts();

            // Focus starts empty, so a button already under the mouse counts as a focus change on
            // the first Update and plays the move sound.
            _focused_button = null;
            _last_focused_button = null;
            _time_since_last_focus_change = 0;

            fgInterface.Get.OpenDialog(this, ebgfx);
        }

        /// <summary>
        /// Defers the switch to the next Update, which cycles to the next text input.
        /// </summary>
        public void ChangeTextInputFocus()
        {
            _b_change_focus = true;
        }

        /// <summary>
        /// First takes focus from every input that has it, remembering the index of the last one
        /// found.
        /// </summary>
        public void ChangeTextInputFocus(fgTextInput wished_new_one)
        {
            int cur_focus_id = -1;

            for(int i = 0;i<Items.Count;i++)
            {
                fgTextInput input = Items[i] as fgTextInput;
                if (input != null && input.HasFocus())
                {
                    input.SetFocus(false);
                    cur_focus_id = i;
                }
            }

            // The requested input is focused directly. Nothing checks that it belongs to Items.
            if (wished_new_one != null)
            {
                wished_new_one.SetFocus(true);
                return;
            }

            // The range covers the Count slots after the current one, ending on it, so the current
            // input is only picked again when it is the sole input.
            for (int i = cur_focus_id+1; i <= cur_focus_id + Items.Count; i++)
            {
                // The index wraps around. With Count 5 and focus at 3, the loop visits 4, 0, 1, 2,
                // 3. With no focused input (-1) it visits 0 to 4. With no items the loop does not
                // run, so no modulo by zero happens.
                int real_id = i % Items.Count;
                fgTextInput input = Items[real_id] as fgTextInput;
                if (input != null)
                {
                    input.SetFocus(true);
                    break;
                }

            }
        }

        /// <summary>
        /// Rebuilds every item's text from Variables.
        /// </summary>
        public void GenerateTexts()
        {
            foreach (fgMenuText item in Items)
            {
                item.GenerateText(Variables);
            }
        }

        /// <summary>
        /// Adds the variable if the name is new, otherwise replaces its value. Texts are not
        /// regenerated here.
        /// </summary>
        public void SetVariable(string variable, string value)
        {
            fgTextVariables var = FindVariable(variable);
            if (var == null)
            {
                Variables.Add(new fgTextVariables(variable, value));

            }
            else
            {
                var.Value = value;
            }
            
        }

        /// <summary>
        /// Regenerates one item by Id. An unknown id is ignored.
        /// </summary>
        public void GenerateSingleText(string text_id)
        {
            fgMenuText text =  FindItemById(text_id);
            if (text != null)
            {
                text.GenerateText(Variables);
            }
        }

        /// <summary>
        /// Does nothing if the dialog is not open. Closes every text input and clears the last
        /// focused button, but the focused button is left as it is until the next Open.
        /// </summary>
        public void Close()
        {
            if (_b_open == false)
                return;

            fgLogger.Log("CloseDialog " + Name);
            for (int i = 0; i < Items.Count; i++)
            {
                fgTextInput input = Items[i] as fgTextInput;
                if (input != null)
                {
                    input.Close();
                }
            }
            _last_focused_button = null;
            _b_open = false;

            fgInterface.Get.CloseDialog(this);
        }

        /// <summary>
        /// One frame of input handling. It runs in this order: pending focus change, mouse scan,
        /// FocusCallback, item updates, face buttons.
        /// </summary>
        public void Update(float delta_time)
        {
            _time_since_last_focus_change += delta_time;

            if (_b_change_focus)
            {
                _b_change_focus = false;
                ChangeTextInputFocus(null);
            }

            fgMenuButton new_focused_button = null;
            Point mouse_point = fgInput.Get.GetMousePoint();

            // Items are scanned in sorted order. The first enabled button under the mouse wins. A
            // text input clicked with the left button takes text focus and also ends the scan, so
            // no button is chosen that frame.
            for (int i = 0; i < Items.Count; i++)
            {
                fgMenuButton btn = Items[i] as fgMenuButton;
                if (btn != null && btn.Enabled)
                {
                    Rectangle rec = btn.ComputeBoundingRectangle();
                    if (rec.Contains(mouse_point))
                    {
                        new_focused_button = btn;
                        break;
                    }
                }
                fgTextInput input = Items[i] as fgTextInput;
                if (input != null)
                {
                    Rectangle rec = input.ComputeBoundingRectangle();
                    // Widens the input's hit area to at least 256 pixels from its left edge. For
                    // example, width 120 becomes 256, while 300 stays 300.
                    if (rec.Width < 256)
                    {
                        rec.Width = 256;
                    }
                    if (rec.Contains(mouse_point) && fgInput.Get.IsMouseButtonPressed(fgInput.EMouseButton.LeftButton))
                    {
                        ChangeTextInputFocus(input);
                        break;
                    }
                }
            }

            if (FocusCallback != null)
            {
                // The returned value is used as it is, including null.
                new_focused_button = FocusCallback(this, new_focused_button);
            }

            // Set when an item sent its message this frame, so the global A message is not sent
            // as well.
            bool b_msg_sent = false;

            // Items update in list order. The first item with a non-empty MessageToSend is sent,
            // and the loop stops, so later items are not updated this frame.
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].Update(delta_time);

                string msg = Items[i].MessageToSend;

                if (msg != "")
                {
                    _SendMsg(msg);
                    b_msg_sent = true;
                    break;
                }
            }

            // On a change, the old button is kept as last focused and the timer restarts. The move
            // sound plays only when a button gains focus, not when focus is lost.
            if (_focused_button != new_focused_button)
            {
                _last_focused_button = _focused_button;
                _focused_button = new_focused_button;
                _time_since_last_focus_change = 0;
                if (fgInterface.Get.PlaySound != null && _focused_button != null)
                    fgInterface.Get.PlaySound("ui_move");
            }

            // At most one of A, B, X and Y is handled per frame, in that priority.
            if (fgInterface.AIsPressed())
            {
                bool b_something_with_sound = false;

                // A focused button sends its MessageConfirm even if an item already sent a message
                // this frame. The valid sound plays only when that message is non-empty.
                if (_focused_button != null)
                {
                    if (_focused_button.MessageConfirm != "")
                    {
                        b_something_with_sound = true;
                    }
                    _SendMsg(_focused_button.MessageConfirm);
                }
                else if (!b_msg_sent)
                {
                    _SendMsg(GlobalAMessage);
                    if (GlobalAMessage != "")
                    {
                        b_something_with_sound = true;
                    }
                }

                if (b_something_with_sound && fgInterface.Get.PlaySound != null)
                    fgInterface.Get.PlaySound("ui_valid");
            }
            else if (fgInterface.BIsPressed())
            {
                // The cancel sound plays even when GlobalBMessage is empty.
                if (fgInterface.Get.PlaySound != null)
                    fgInterface.Get.PlaySound("ui_cancel");
                _SendMsg(GlobalBMessage);
            }
            else if (fgInterface.XIsPressed())
            {
                if (fgInterface.Get.PlaySound != null)
                    fgInterface.Get.PlaySound("ui_valid");
                _SendMsg(GlobalXMessage);
            }
            else if (fgInterface.YIsPressed())
            {
                if (fgInterface.Get.PlaySound != null)
                    fgInterface.Get.PlaySound("ui_valid");
                _SendMsg(GlobalYMessage);
            }
        }
        /// <summary>
        /// The background is centred in the title-safe area and then shifted by pos. Alpha is
        /// scaled from 0–255 to a tint, so 128 gives about 0.5. Visible items are drawn in list
        /// order, then DrawCallback draws on top.
        /// </summary>
        public void Draw(SpriteBatch sb, Vector2 pos, byte alpha)
        {
            if (_bg_texture != null)
            {
                Rectangle tsa = fgGame.TitleSafeArea;
                Vector2 v = new Vector2(tsa.Center.X - (_bg_texture.Width / 2f), fgGame.TitleSafeArea.Center.Y - (_bg_texture.Height / 2f)) + pos;
                sb.Draw(_bg_texture, v, Color.White * (alpha / 255f));
            }

            for (int i = 0; i < Items.Count; i++)
            {
                fgMenuText txt = Items[i];
                if (txt.Visible)
                    txt.Draw(this, sb, pos, alpha);
            }

            if (DrawCallback != null)
            {
                DrawCallback(this, sb, pos, alpha);
            }
        }

        /// <summary>
        /// Changes only the first item with a matching Id. An unknown name is ignored.
        /// </summary>
        public void ShowItem(string item_name, bool visible)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Id == item_name)
                {
                    Items[i].Visible = visible;
                    return;
                }
            }
        }

        /// <summary>
        /// Linear search by name. Returns the first match, or null.
        /// </summary>
        public fgTextVariables FindVariable(string var_name)
        {
            for (int i = 0; i < Variables.Count; i++)
            {
                if (Variables[i].Name == var_name)
                {
                    return Variables[i];
                }
            }

            return null;
        }

        public fgMenuButton FindButtonByMessage(string message)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                // Asking for "" returns the first button whose MessageConfirm is empty.
                if (Items[i] as fgMenuButton != null && (Items[i] as fgMenuButton).MessageConfirm == message)
                {
                    return (fgMenuButton)Items[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search by Id. Returns the first match, or null.
        /// </summary>
        public fgMenuText FindItemById(string id)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Id == id)
                {
                    return Items[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Empty messages are dropped, and so is everything while no callback is set. If the
        /// callback returns false and the message starts with "url:", the text after the prefix is
        /// looked up with fgGame.Get.GetString and the result is passed to ShellExecute. For
        /// example, "url:site" looks up "site".
        /// </summary>
        private void _SendMsg(string message)
        {
            if (_msg_cbk != null && message != "")
            {
                fgLogger.Log(message + " sent from " + Name);
                if (!_msg_cbk(this, message))
                {
                    if (message.StartsWith("url:"))
                    {
                        fgGenerics.ShellExecute(fgGame.Get.GetString(message.Substring(4)));
                    }
                }
            }
        }
    }
}
