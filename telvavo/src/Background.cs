/*
 * Draws a full-screen background image as a manager in the game loop. LoadContent fetches the
 * texture once, and each Draw then renders it at the origin inside a profiled sprite batch.
 */
using velralix;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;



namespace telvavo
{

    public class Background : fgManager
    {
        Texture2D _back;

        public Background()
        { }

        public override void LoadContent()
        {
            base.LoadContent();

            // Draw uses this texture, so LoadContent has to run before the first Draw.
            _back = fgGame.Get.Content.Load<Texture2D>("img/background");
        }


        public override void Draw(float delta_time)
        {
            base.Draw(delta_time);

            ProfInfo p = fgProfile.Get.BeginProf("BG.Draw");
            {
                // The matrix from Resolution applies to every sprite drawn before End.
                fgGame.Get.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
                                             DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Resolution.GetTransformationMatrix());

                fgGame.Get.SpriteBatch.Draw(_back, Vector2.Zero, Color.White);
                fgGame.Get.SpriteBatch.End();
            }
            p.EndProf();
        }
    }
}
