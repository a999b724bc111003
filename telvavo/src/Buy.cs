/*
 * Runs the purchase dialog, where the player enters a mail address and a key. LoadContent must run
 * before Open, Update, Close or IsOpen, because they all use _dialog. Open resets the fields and
 * passes UICallback to the dialog. While the dialog is open, Update runs each frame: it lowercases
 * the mail text and rebuilds the key text in dashed groups of five. UICallback handles the
 * dialog's messages, checks the entered mail and key with fgGenerics.PatateAuBeurre, and on
 * success stores both in the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using velralix;
using swg12Shared;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace telvavo
{
	public class Buy
	{
		fgMenuDialog	_dialog;
		public const string DialogName = "buyPC";
		public delegate void BuyCallback(string message);
		BuyCallback _cbk;
		fgMsgBox	_msg_box;


		public bool	IsOpen	{ get { return _dialog.IsOpen; } }

		public Buy()
		{
		}

		public void	LoadContent()
		{
			_dialog = fgGame.Get.Content.Load<fgMenuDialog>("dlg/buyPC");
			(_dialog.FindItemById("BuyUrl"))	.SetMenuInteraction(fgMenuInteraction.EAnimType.Blink, 0, false, Color.CornflowerBlue, "buyurl");
			(_dialog.FindItemById("m_instructions"))	.SetMenuInteraction(fgMenuInteraction.EAnimType.Blink, 0, true, Color.CornflowerBlue, "buyurl");
			_dialog.LoadContent();
		}

		public void	Open()
		{
			Open(false, false, null);
		}

		public void	Open(bool b_with_exit, bool b_main_menu_if_back, BuyCallback bcc)
		{
			_cbk = bcc;
			_dialog.Variables.Clear();
			// Variables are cleared and refilled on each Open, so only the instructions variable
			// is set.
			_dialog.Variables.Add(new fgTextVariables("m_instructions", fgGame.Get.GetString("GetCodeOnline")));
			_dialog.Open(UICallback);
			_dialog.ChangeTextInputFocus(_dialog.FindItemById("ti_mail") as fgTextInput);
			fgMenuText t = _dialog.FindItemById("Quit");
			t.Visible = b_with_exit;
			if ((t = _dialog.FindItemById("X")) != null) t.Visible = b_with_exit;
			fgMenuButton b = _dialog.FindItemById("Quit") as fgMenuButton;
			if (b != null) b.Enabled = b_with_exit;
			// The Back button's confirm message chooses between plain closing ("back") and closing
			// plus switching to main menu mode ("mainmenu") in UICallback.
			if ((b = _dialog.FindItemById("Back") as fgMenuButton) != null) b.MessageConfirm = b_main_menu_if_back ? "mainmenu" : "back";
			fgTextInput ti = _dialog.FindItemById("ti_mail") as fgTextInput;
			if (ti != null) ti.SetText("");
			ti = _dialog.FindItemById("ti_key") as fgTextInput;
			if (ti != null) ti.SetText("");
			// Resetting the previous key length keeps a stale length from triggering the
			// dash-deletion rule in Update.
			_prev_key = "";
		}

		string _prev_key = "";
		public void	Update(float delta_time)
		{
			if (_dialog.IsOpen)
			{
				// Outside trial mode the dialog is closed, but the rest of this frame's text
				// handling still runs.
				if (!fgGame.Get.IsTrialMode()) Close();
				fgTextInput t = _dialog.FindItemById("ti_mail") as fgTextInput;
				if (t != null)
				{
					t.SetText(t.GeneratedText.ToLower());
				}
				t = _dialog.FindItemById("ti_key") as fgTextInput;
				if (t != null)
				{
					string tt = t.GeneratedText.ToUpper();
					// After a Remove, i is stepped back so the character that slid into position i
					// is checked too.
					for (int i = 0; i < tt.Length; ++i)
					{
						if (!fgGenerics.beurre_chars.Contains(tt[i]))
						{
							tt = tt.Remove(i, 1);
							i--;
						}
					}
					// A dash sits after 5 and after 10 characters. Trace: the previous text was
					// "ABCDE" (shown as "ABCDE-"); deleting the dash leaves "ABCDE" again, the
					// same length as _prev_key, so one key character is removed as well, giving
					// "ABCD".
					if (t.LastKeyHandled == 8)
					{
						if (tt.Length == 5 && _prev_key.Length == 5) tt = tt.Remove(4);
						if (tt.Length == 10 && _prev_key.Length == 10) tt = tt.Remove(9);
						t.LastKeyHandled = '\0';
					}
					if (tt.Length > 15) tt = tt.Remove(15);
					// _prev_key holds the stripped text, capped at 15 characters and without
					// dashes.
					_prev_key = tt;
					// The dash at 10 goes in first so that the dash at 5 does not shift it:
					// "ABCDEFGHIJKLMNO" becomes "ABCDE-FGHIJ-KLMNO".
					if (tt.Length >= 10) tt = tt.Insert(10, "-");
					if (tt.Length >= 5) tt = tt.Insert(5, "-");
					t.SetText(tt);
				}
			}
		}

		public void Close()
		{
			if (_dialog.IsOpen) _dialog.Close();
		}

		public bool	UICallback(fgMenuDialog sender, string message)
		{
			// The external callback sees every message, including ones this method does not
			// handle.
			if (_cbk != null) _cbk(message);
			if (message == "exit")
			{
				Game1.Get.Exit();
				return true;
			}
			else if (message == "buy")
			{
				return true;
			}
			else if (message == "back")
			{
				Close();
				return true;
			}
			else if (message == "mainmenu")
			{
				Close();
				fgGame.Get.SetGameModeId(Game1.GAME_MODE_MAINMENU);
				return true;
			}
			else if (message == "buydialogok")
			{
				fgMenuText tm = _dialog.FindItemById("ti_mail");
				string tim = tm != null ? tm.GeneratedText : "";
				string tik = _dialog.FindItemById("ti_key").GeneratedText;
				bool	b_found = fgGenerics.PatateAuBeurre(tim, tik);
				if (b_found)
				{
					// On success the mail and key are stored in Save, and SaveGame then writes
					// them out.
					Game1.Get.Save.Mail = tim;
					Game1.Get.Save.Serial = tik;
					_dialog.Close();
					_msg_box = new fgMsgBox(Game1.Get.GetString("GameBought"), "");
					_msg_box.Open(null);
					Game1.Get.SaveGame();
				}
				else
				{
					_msg_box = new fgMsgBox(Game1.Get.GetString("InvalidKey"), "");
					_msg_box.Open(null);
				}
				return true;
			}
			else if (message == "buydialogcancel")
			{
				_dialog.Close();
				return true;
			}
			else if (message == "buyurl")
			{
				fgGenerics.ShellExecute(_BuyUrl());
				return true;
			}

			// Unrecognised messages return false.
			return false;
		}

		string _BuyUrl()
		{
			return Game1.Get.GetString("BuyUrl") + "&ref=game";
		}
	}
}
