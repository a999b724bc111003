/*
 * A menu button is a centred menu text with a background sprite. LoadContent optionally loads a
 * custom sprite sheet whose top half is the normal image and bottom half the hovered image;
 * otherwise the interface-wide button sprites are used. Draw cross-fades the two sprites and the
 * text colour over about 0.2 s whenever focus enters or leaves the button, then draws the text on
 * top. The hit rectangle is either a custom rectangle stored relative to Pos or the sprite size
 * centred on the text. The EDIT methods create and then adjust that custom rectangle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace velralix
{
	/// <summary>
	///  メニューボタン
	/// </summary>
	public class fgMenuButton : fgMenuText
	{
		/// <summary>
		/// The message this button sends to its dialog when pressed; buttons are also found by it.
		/// </summary>
		public  string				MessageConfirm = "";	// '!' が入ってたら確認ダイアログを作ろう

		/// ボタンが有効かどうか
		[ContentSerializerIgnore]
		public bool					Enabled = true;

		/// 独自ボタンスプライト名
		[ContentSerializerAttribute( Optional = true )]
		public string				CustomSprite = "";
		/// <summary>
		/// A Width of 0 means unset. When set, X and Y are offsets from Pos rather than screen
		/// coordinates.
		/// </summary>
		[ContentSerializerAttribute( Optional = true )]
		public Rectangle			CustomBoundingRectangle;

		/// <summary>
		/// Parameterless constructor for the content serializer; alignment and the other fields
		/// come from the loaded data.
		/// </summary>
		public fgMenuButton()
		{
		}

		public fgMenuButton( string id, Vector2 pos, string msg_confirm )
			: base( id, pos, velralix.TextAlignment.Center ) // Centerで決め打ち
		{
			this.MessageConfirm 	= msg_confirm;
		}

		public void LoadContent()
		{
			// 独自ボタンスプライト名が有れば成功しているか確認
			if( CustomSprite != "" ) {
				// Tries the name as given first, then under "dlg/". A 200×80 image yields two
				// 200×40 frames, at y = 0 and y = 40.
				Texture2D img = fgGame.Get.TryLoadContent<Texture2D>( CustomSprite );
				if( img == null ) {
					// 次案
					img = fgGame.Get.TryLoadContent<Texture2D>( "dlg/" + CustomSprite );
				}

				if( img != null ) {
					_custom_sprite = new fgDrawSprite(
						img, new Rectangle(
							0, 0, img.Width, img.Height / 2 ) );
					_custom_sprite_over = new fgDrawSprite(
						img, new Rectangle(
							0, img.Height / 2, img.Width, img.Height / 2 ) );
				}
				else {
					// Clearing the name makes later loads skip the lookup.
					CustomSprite = "";
				}
			}
			else {
				_custom_sprite_over = _custom_sprite = null;
			}
		}

		//----------------------------------------------
		/// ボタンスプライト（上書き）
		private fgDrawSprite ButtonSpriteOver{
			// A null custom sprite falls back to the interface-wide sprite.
			// ComputeBoundingRectangle reads ButtonSprite's size, so it depends on one of the two
			// existing.
			get{ return ( _custom_sprite_over == null ) ? fgInterface.Get.ButtonSpriteOver : _custom_sprite_over; }
		}
		/// ボタンスプライト
		private fgDrawSprite ButtonSprite{
			get{ return ( _custom_sprite == null ) ? fgInterface.Get.ButtonSprite : _custom_sprite; }
		}
		/// 独自ボタンスプライト
		private fgDrawSprite _custom_sprite;
		/// 独自ボタンスプライト（オーバー時用）
		private fgDrawSprite _custom_sprite_over;

		//----------------------------------------------
		public override void Draw(
			fgMenuDialog dialog,
			SpriteBatch sb,
			Vector2 pos_dlg,
			byte alpha )
		{
			// A disabled button draws nothing at all, not even its text.
			if( this.Enabled ) {
				float	focus = 0;
				// 色。－－－－－－－－－－－－－－－－－－－
				{
					// フォーカスが変わったからの経過秒数
					float time_since_last_focus_change = dialog.TimeSinceLastFocusChange;

					// フォーカスされていて透明度最大０．２秒くらい
					if( ( dialog.FocusedButton == this )
						|| ( dialog.LastFocusedButton == this )
						) {
						if( time_since_last_focus_change < .2f ) {
							// Focus ramps from 0 to 1 over 0.2 s: at 0.1 s focus is 0.5, and
							// SmoothStep(0, 1, 0.5) stays 0.5. The button losing focus uses 1 −
							// focus, so it fades out while the new one fades in.
							focus = time_since_last_focus_change / .2f;
						}
						else {
							focus = 1.0f;
						}

						if( dialog.LastFocusedButton == this ) {
							focus = 1.0f - focus;
						}

						focus = MathHelper.SmoothStep( 0, 1, focus );
					}
					// Focus 0 gives the default colour and 1 the selected colour, with a blend in
					// between.
					Color = Color.Lerp(
						fgInterface.Get.DefaultColor,
						fgInterface.Get.SelectedBtnColor,
						focus );
				}
				// 拡大率。－－－－－－－－－－－－－－－－－－
				float	alpha_delta = 1.0f;

				// 背景オーバー
				Rectangle bound_rect = this.ComputeBoundingRectangle();
				float alpha_back = fgMath.LerpClamp( focus, 0.5f, 1.0f, 1.0f, 0.0f );
				if( ButtonSprite != null ) {
					// alpha / 255 turns the byte into a 0–1 factor; the normal sprite is weighted
					// by alpha_back, the hovered sprite by focus.
					ButtonSprite.DrawCenteredRotatedScaled(
						sb,
						new Vector2( bound_rect.Center.X, bound_rect.Center.Y ) + pos_dlg,
						0.0f,
						Color.White * ( alpha * alpha_back  * alpha_delta / 255.0f ),
						alpha_delta );
				}
				// オーバー時ボタン
				if( ButtonSpriteOver != null ) {
					ButtonSpriteOver.DrawCenteredRotatedScaled(
						sb,
						new Vector2( bound_rect.Center.X, bound_rect.Center.Y ) + pos_dlg,
						0.0f,
						Color.White * ( alpha * focus * alpha_delta / 255.0f ),
						alpha_delta );
				}

				// 文字
				base.Draw( dialog, sb, pos_dlg, alpha );
			}
		}

		public override Rectangle ComputeBoundingRectangle()
		{
			if( this.CustomBoundingRectangle.Width != 0 ) {
				// Custom offsets (−50, −20, 100, 40) with Pos (300, 200) give (250, 180, 100, 40).
				return new Rectangle(
					this.CustomBoundingRectangle.X + (int)this.Pos.X,
					this.CustomBoundingRectangle.Y + (int)this.Pos.Y,
					this.CustomBoundingRectangle.Width,
					this.CustomBoundingRectangle.Height );
			}
			Point center = base.ComputeBoundingRectangle().Center;

			Rectangle rect;
			// The sprite-sized box is centred on the text's box: centre (300, 190) with a 120×48
			// sprite gives (240, 166, 120, 48).
			rect.X = center.X - (int)( this.ButtonSprite.Width * 0.5f );
			rect.Y = center.Y - (int)( this.ButtonSprite.Height * 0.5f );
			rect.Width = this.ButtonSprite.Width;
			rect.Height = this.ButtonSprite.Height;
			return rect;
		}

		/// カスタムバウンディング矩形をスケールする。
		public void EDITScaleCustomBoundingRect( Vector2 change )
		{
			// On first edit the computed size is copied and centred on Pos, so later edits always
			// work on Pos-relative values.
			if( this.CustomBoundingRectangle.Width == 0 ) {
				this.CustomBoundingRectangle = this.ComputeBoundingRectangle();
				this.CustomBoundingRectangle.X = -this.CustomBoundingRectangle.Width / 2;
				this.CustomBoundingRectangle.Y = -this.CustomBoundingRectangle.Height / 2;
			}
			// Grows symmetrically: change (10, 4) adds 10 to Width and moves X left by 5. The cast
			// happens before halving, so an odd change of 3 shifts X by only 1.
			this.CustomBoundingRectangle.Width  += (int)change.X;
			this.CustomBoundingRectangle.Height += (int)change.Y;
			this.CustomBoundingRectangle.X      -= (int)change.X / 2;
			this.CustomBoundingRectangle.Y      -= (int)change.Y / 2;
		}

		/// カスタムバウンディング矩形を平行移動させる。
		public void EDITMoveCustomBoundingRect( Vector2 change )
		{
			if( this.CustomBoundingRectangle.Width == 0 ) {
				this.CustomBoundingRectangle = this.ComputeBoundingRectangle();
				this.CustomBoundingRectangle.X = -this.CustomBoundingRectangle.Width / 2;
				this.CustomBoundingRectangle.Y = -this.CustomBoundingRectangle.Height / 2;
			}
			this.CustomBoundingRectangle.X 		+= (int)change.X;
			this.CustomBoundingRectangle.Y      += (int)change.Y;
		}
	}
}
