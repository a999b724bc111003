using System;
using System.Text;
using velralix;

namespace telvavo
{
#if WINDOWS || XBOX
	public class Options
	{
		fgMenuDialog		_dialog;
		public const string	DialogName = "OptionsPC";
		
		public delegate	void	OptionsClosedFunc();

		public OptionsClosedFunc	OptionsClosed;

		public		Options()
		{
			_dialog = fgGame.Get.Content.Load<fgMenuDialog>("dlg/OptionsPC");
			_dialog.LoadContent();
		}

		public void	Open(EBGFX ebgfx)
		{
			_SendVars();
			_dialog.Open(UIMessageCbk, ebgfx);
		}

		void	_SendVars()
		{
			Save s = Game1.Get.Save;
			_dialog.Variables.Clear();
			_dialog.Variables.Add(new fgTextVariables("m_SFXVolume",	s.SFXVolume.ToString()));
			_dialog.Variables.Add(new fgTextVariables("m_MusicVolume",	s.MusicVolume.ToString()));
			_dialog.Variables.Add(new fgTextVariables("m_ColorBlind",	s.ColorBlind ? fgGame.Get.GetString("Yes")	: fgGame.Get.GetString("No")));
			_dialog.Variables.Add(new fgTextVariables("m_GfxQuality",	s.GfxQuality ? fgGame.Get.GetString("High")	: fgGame.Get.GetString("Low")));
			_dialog.Variables.Add(new fgTextVariables("m_Fullscreen",	s.FullScreen ? fgGame.Get.GetString("Yes")	: fgGame.Get.GetString("No")));
			if (GMGame.Get != null) GMGame.Get.Balls.UpdateColorBlind();
		}

		public bool	Update(float delta_time)
		{
			if (!_dialog.IsOpen) return false;
			if ((_dialog.FocusedButton != null) && (_dialog.FocusedButton.MessageConfirm != "back"))
			{
				Save s = Game1.Get.Save;
				if (fgInterface.LeftIsPressed())
				{
					if (_dialog.FocusedButton.MessageConfirm == "sfx")
					{
						s.SFXVolume--;
						if (s.SFXVolume < 0) s.SFXVolume = 0;
					}
					else if (_dialog.FocusedButton.MessageConfirm == "music")
					{
						s.MusicVolume--;
						if (s.MusicVolume <= 0) s.MusicVolume = 0;
					}
					else if (_dialog.FocusedButton.MessageConfirm == "clrb")
					{
						s.ColorBlind = !s.ColorBlind;
					}
					else if (_dialog.FocusedButton.MessageConfirm == "vibr")
					{
						s.Vibration = !s.Vibration;
					}
				}
				if (fgInterface.RightIsPressed())
				{
					if (_dialog.FocusedButton.MessageConfirm == "sfx")
					{
						s.SFXVolume++;
						if (s.SFXVolume >= Save.MAX_VOLUME) s.SFXVolume = Save.MAX_VOLUME;
					}
					else if (_dialog.FocusedButton.MessageConfirm == "music")
					{
						s.MusicVolume++;
						if (s.MusicVolume >= Save.MAX_VOLUME) s.MusicVolume = Save.MAX_VOLUME;
					}
					else if (_dialog.FocusedButton.MessageConfirm == "clrb")
					{
						s.ColorBlind = !s.ColorBlind;
					}
					else if (_dialog.FocusedButton.MessageConfirm == "vibr")
					{
						s.Vibration = !s.Vibration;
					}
				}
				_SendVars();
				_dialog.GenerateTexts();
				Game1.Get.SetUpVolumes();
			}
			return true;
		}

		public bool	UIMessageCbk(fgMenuDialog sender, string message)
		{
			Save s = Game1.Get.Save;
			if (message == "back")
			{
				_dialog.Close();
				if (OptionsClosed != null) OptionsClosed();
				Game1.Get.SaveGame();
				return true;
			}
			else if (message.StartsWith("music"))
			{
				if (message == "musicm")
				{
					s.MusicVolume--;
					if (s.MusicVolume < 0) s.MusicVolume = Save.MAX_VOLUME;
				}
				else
				{
					s.MusicVolume++;
					if (s.MusicVolume > Save.MAX_VOLUME) s.MusicVolume = 0;
				}
				_SendVars();
				_dialog.GenerateTexts();
				return true;
			}
			else if (message.StartsWith("sfx"))
			{
				if (message == "sfxm")
				{
					s.SFXVolume--;
					if (s.SFXVolume < 0) s.SFXVolume = Save.MAX_VOLUME;
				}
				else
				{
					s.SFXVolume++;
					if (s.SFXVolume > Save.MAX_VOLUME) s.SFXVolume = 0;
				}
				_SendVars();
				_dialog.GenerateTexts();
				return true;
			}
			else if (message == "clrb")
			{
				s.ColorBlind = !s.ColorBlind;
				_SendVars();
				_dialog.GenerateTexts();
				return true;
			}
			else if (message == "vibr")
			{
				s.Vibration = !s.Vibration;
				_SendVars();
				_dialog.GenerateTexts();
				return true;
			}
			else if (message == "fullscreen")
			{
				Resolution.ToggleFullscreen();
				_SendVars();
				_dialog.GenerateTexts();
				return true;
			}
			else if (message == "gfxq")
			{
				s.GfxQuality = !s.GfxQuality;
				_SendVars();
				_dialog.GenerateTexts();
				return true;
			}
			return false;
		}
	}
#endif
}
