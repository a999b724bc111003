/*
 * A positioned piece of menu text whose displayed string is built by GenerateText and must be
 * rebuilt before it shows or measures correctly. The Id is either literal text after a leading '§'
 * or a key translated by the interface, and matching text variables fill its {n} placeholders. '§'
 * markers in the result split it into coloured runs stored as child fgMenuText objects, laid out
 * line by line with alignment; Draw then draws those runs instead of the whole string. An optional
 * interaction object is updated each frame and supplies MessageToSend while hovered and clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace velralix
{
	/// <summary>
	///  基本メニューテキスト
	/// </summary>
	public class fgMenuText
	{
		/// ID
		public string			Id;
		/// 位置
		public Vector2 			Pos; 	// 原点位置
		/// テキストアライン
		public TextAlignment	TextAlignment;

		///。以下コンテント読み込み時用
		//（編集時ここに保存しとこう）
		//
		/// フォント
		[ContentSerializerAttribute( Optional = true )]
		public EFont			EFont = EFont.Small;
		/// 色
		[ContentSerializerAttribute( Optional = true )]
		public Color			Color = Color.White;
		/// 表示されている（コンテント用）
		[ContentSerializerIgnore]
		public bool				Visible { get; set; }

		//----------------------------------------------

		public fgMenuText()
		{
			Visible 	= true;
		}

		public fgMenuText( fgMenuText src )
		{
			// Copies layout and style only; generated text, coloured runs, interaction and alpha
			// start fresh.
			Id			= src.Id;
			Pos			= src.Pos;
			this.TextAlignment	= src.TextAlignment;
			EFont		= src.EFont;
			Color		= src.Color;
			Visible		= src.Visible;
		}

		public fgMenuText( string id, Vector2 pos, TextAlignment ta )
		{
			Id 			= id;
			Pos 		= pos;
			this.TextAlignment	= ta;
			Visible		= true;
		}

		/// 自動テキスト生成
		/// （通常「区切り」はXML_Textにあるので、、
		/// 必要に応じて上書きして「自動テキスト生成」などに使おう）
		public virtual void GenerateText( List<fgTextVariables> ltv )
		{
			//
			// メニューボタンが '§' で始まっていた場合、
			// 残りをそのまま文字にして、
			// そうでないなら、固有のＩＤ用のテキストを
			// 使うという事で
			//

			// '{数字}'が含まれている場合、それを置き換えるテキストを抜き出す
			List<string> variables = new List<string>();

			// カラーテキストを破棄
			if( _colored_text != null ) {
				// Old runs are dropped so a regenerated plain string is not hidden behind stale
				// coloured runs.
				_colored_text.Clear();
				_colored_text = null;
			}

			// 元テキスト
			string text = this.Id;
			_generated_text = "";

			//
			if( ltv != null ) {
				for( int i = 0; i < ltv.Count; ++i )
				{
					fgTextVariables tv = ltv[i];
					// A variable whose name equals the Id replaces the text outright with no
					// formatting. A name that is the Id plus one more character is a placeholder
					// value; values are added in list order, not by that last character. With Id
					// "score", entries "score1" and "score2" fill {0} and {1}.
					if( this.Id == tv.Name )
					{
						_generated_text = tv.Value;
					}
					else if(
						tv.Name.Substring( 0, tv.Name.Length - 1 ) == this.Id )
					{
						variables.Add( tv.Value );
					}
				}
			}

			if( _generated_text == "" ) {
				// 足りてない分はダミーを作る
				for( int i = variables.Count; i < 9; ++i ) {
					variables.Add( "{" + i + "}" );
				}

				string trad_model = "";

				// メニューボタンが '§' で始まっていた場合
				if( text[0] == '§' ) {
					trad_model = text.Remove( 0, 1 );
				}
				else {
					// 通常の処理
					trad_model = fgInterface.Get.TranslatedTextFromId( text );
				}

				// Variableがある場合
				if( variables.Count > 0 ) {
					object[] arr = null;
					arr = new object[ variables.Count ];
					for( int i = 0; i < variables.Count; ++i ) {
						arr[i] = variables[i];
					}

					// 文字列の置き換え
					_generated_text = string.Format( trad_model, arr );
				}
				else {
					// 文字列の置き換え
					_generated_text = string.Format( trad_model );
				}
			}


			// カラーテキストを生成
			if( _generated_text.Contains( '§' ) ) {
				// Each '§', newline or end of string closes a run from j to i; a non-empty run
				// becomes a child at cur_pos, which then advances by the run's width plus font
				// spacing.
				int start_line_index = 0;
				Vector2 pos = Pos;
				Vector2 cur_pos = Pos;
				_colored_text = new List<fgMenuText>();
				Color cur_color = this.Color;
				bool b_special = false;
				for( int i = 0, j = 0; i <= _generated_text.Length; ++i ) {
					if( ( i == _generated_text.Length )
						||  ( _generated_text[i] == '§' )
						||  ( _generated_text[i] == '\n' ) ) {

						string colored_text = _generated_text.Substring( j, i - j );

						if( colored_text.Length > 0 ) {
							fgMenuText tmt 		= new fgMenuText();
							tmt._generated_text = colored_text;
							tmt.Color 			= cur_color;
							tmt.EFont			= this.EFont;
							tmt.Id				= null;
							tmt.Pos				= cur_pos;

							this._colored_text.Add( tmt );

							// 次の場所はココ
							cur_pos.X += ( tmt.GetFont().MeasureString( tmt.GeneratedText ).X + tmt.GetFont().Spacing );
						}

						if( i == _generated_text.Length ) {
							break;
						}

						if( _generated_text[i] == '\n' ) {
							// A newline aligns the finished line, starts the next line one
							// LineSpacing lower, and returns X to the start.
							_UpdateColoredTextForLastLine( start_line_index, (int)cur_pos.X );
							start_line_index = this._colored_text.Count;
							cur_pos.Y += this.GetFont().LineSpacing;
							cur_pos.X = pos.X;
						}
						else if( _generated_text[i] == '§' ) {
							// '§' toggles: an opening one reads a colour and moves i past its
							// code, a closing one restores this text's colour.
							b_special = !b_special;
							if( b_special ) {
								cur_color = _ComputeColor( _generated_text, ref i );
							}
							else {
								cur_color = Color;
							}
						}

						// Skips the marker character; after _ComputeColor, i sits on the last
						// character of the colour code, so the next run starts right after it.
						j = i + 1;
					}
				}

				// The last line has no trailing newline, so it is aligned here.
				this._UpdateColoredTextForLastLine( start_line_index, (int)cur_pos.X );

				// センタリング

				int center_delta = (int)( Pos.Y - cur_pos.Y );

				// Moves every run up by the height added by the newlines, so the last line ends at
				// Pos.Y: two newlines with LineSpacing 20 lift all runs by 40.
				for( int i = 0; i < _colored_text.Count; ++i ) {
					_colored_text[i].Pos.Y += center_delta;
				}
			}
		}

		private void _UpdateColoredTextForLastLine( int cur_line_start, int end_position )
		{
			int x_shift = 0;
			if( this.TextAlignment == velralix.TextAlignment.Center ) {
				// Centre shifts a line by half its width: a line from X 100 to 300 moves 100 left.
				// Right subtracts the full width minus the trailing spacing added after the last
				// run. Left does not move.
				x_shift = -(int)( end_position - Pos.X ) / 2;
			}
			else if( this.TextAlignment == velralix.TextAlignment.Right ) {
				x_shift = -(int)( end_position - Pos.X - GetFont().Spacing );
			}

			for( int i = cur_line_start; i < _colored_text.Count; ++i ) {
				_colored_text[i].Pos.X += x_shift;
			}
		}

		private Color _ComputeColor( string text, ref int iss )
		{
			// 2文字目が'X'だったらハイライト色にする。
			if( text[iss + 2] == 'X' ) {
				iss += 2;
				return fgInterface.Get.TextHighlightColor;
			}

			Color color = new Color(
				Convert.ToInt32( text.Substring( iss + 2, 2 ), 16 ) ,
				Convert.ToInt32( text.Substring( iss + 4, 2 ), 16 ) ,
				Convert.ToInt32( text.Substring( iss + 6, 2 ), 16 ) );
			iss += 7;

			return color;
		}

		/// バウンディング矩形を計算
		public virtual Rectangle ComputeBoundingRectangle()
		{
			// Empty text is measured as a space so the box still has a line's height.
			Vector2 Size 	= GetFont().MeasureString(
				GeneratedText.Length == 0 ? " " : GeneratedText );
			Vector2 Org 	= Vector2.Zero;
			// ボタン用フォントは高さ1/2でいいのだ。
			if( this.GetFont() != fgInterface.Get.FontButtons ) {
				// Ordinary fonts put Pos at the bottom of the text; the button font puts it at the
				// vertical middle. Small font, size 80×20, centred, at Pos (200, 100) gives (160,
				// 80, 80, 20).
				Org.Y  		= Size.Y;
			}
			else {
				Org.Y  		= Size.Y / 2.0f;
			}

			if( this.TextAlignment == TextAlignment.Right ) {
				Org.X 	= Size.X;
			}
			else if( this.TextAlignment == TextAlignment.Center ) {
				Org.X 	= Size.X / 2.0f;
			}

			Org = Pos - Org;
			return new Rectangle(
					(int)(Org.X),
					(int)(Org.Y),
					(int)(Size.X),
					(int)(Size.Y));
		}

		/// フォントを取得
		public virtual SpriteFont GetFont()
		{
			// Any value other than Small selects the large font.
			return ( this.EFont == EFont.Small )
					? fgInterface.Get.FontSmall
					: fgInterface.Get.FontLarge;
		}

		public string GeneratedText
		{
			get{ return _generated_text; }
		}

		protected string _generated_text = "";

		/// マウス・タッチ入力用
		fgMenuInteraction _interaction;

		public void SetAlpha( float a ) {
			_alpha = a;
		}
	    private float _alpha = 1;

		public void SetMenuInteraction( fgMenuInteraction.EAnimType anim_type,
			float anim_value_max,
			bool b_alpha_sine,
			Color overed_color,
			string message )
		{
			_interaction = new fgMenuInteraction(
								this,
								anim_type,
								anim_value_max,
								b_alpha_sine,
								overed_color,
								message );
		}

		public string MessageToSend
		{
			get {
				// Non-empty only while the pointer is over the text and the left button reports
				// pressed; otherwise "".
				if( ( _interaction != null )
					&& _interaction.Overed 
					&& ( fgInput.Get.IsMouseButtonPressed( fgInput.EMouseButton.LeftButton ) ) ) {
					return _interaction.Message;
				}
				return "";
			}
		}

		//----------------------------------------------

		public virtual void Update( float delta_time )
		{
			if( _interaction != null ) {
				_interaction.Update( delta_time );
			}
		}

		public virtual void Draw(
			fgMenuDialog dialog,
			SpriteBatch sb,
			Vector2 pos_dlg,
			byte alpha )
		{
			// _alpha (1 by default) scales the dialog's alpha for this text and any runs it draws.
			alpha = (byte)(alpha * _alpha);
			string text = _generated_text;
			// Ids starting with "g_" get their string from the game callback at draw time, except
			// while editing. Coloured runs have null Ids, so they never call it.
			if( this.Id != null && this.Id.StartsWith( "g_" ) && fgInterface.Get.GameTextsCallback != null && !fgInterface.Get.IsInEdition ) {
				text = fgInterface.Get.GameTextsCallback( dialog, this, sb, pos_dlg, alpha );
			}

			if( _colored_text != null ) {
				// When coloured runs exist they replace the whole string, including any text the
				// callback returned.
				for( int i = 0; i < _colored_text.Count; ++i ) {
					this._colored_text[i].Draw( dialog, sb, pos_dlg, alpha );
				}
			}
			else {
				if( text != null ) {
					fgInterface.Get.DrawText(
						sb,
						GetFont(),
						Pos + pos_dlg,
						text,
						this.TextAlignment,
						Color * ( alpha / 255.0f ) );
				}
			}
		}
		private List<fgMenuText> _colored_text;
	}

}
