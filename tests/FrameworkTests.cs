using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using velralix;
using Xunit;

namespace tests
{
    /// The framework's screen, text-input and reader rules.
    public class FrameworkTests
    {
        class Screen : GameScreen
        {
            public bool Unloaded;
            public override void UnloadContent() { Unloaded = true; }
        }

        // A decimal written with a dot reads as such, whatever the culture.
        [Fact]
        public void XmlReaderReadsDecimalsWithADot()
        {
            fgXmlReader reader = new fgXmlReader();
            reader.LoadFragment("<v>1.5</v>");
            Assert.Equal(1.5f, reader.ReadFloat("v"));
        }

        // fgGame._SetGameMode creates the next mode once the old one has left GetScreens(): that
        // must happen only after its transition off, together with its UnloadContent.
        [Fact]
        public void ExitingScreenLeavesAfterItsTransitionOff()
        {
            new fgInterface(180);
            var manager = new ScreenManager(1000);
            var screen = new Screen { TransitionOffTime = TimeSpan.FromSeconds(0.35) };
            manager.AddScreen(screen, null);
            var frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1));
            manager.Update(frame);
            screen.ExitScreen();
            for (int i = 0; i < 3; ++i)
            {
                manager.Update(frame);
                Assert.Contains(screen, manager.GetScreens());
                Assert.False(screen.Unloaded);
            }
            manager.Update(frame);
            Assert.DoesNotContain(screen, manager.GetScreens());
            Assert.True(screen.Unloaded);
        }

        static void Type(fgTextInput input, char c, Keys key = Keys.None)
        {
            input.OnTextInput(null, new TextInputEventArgs(c, key));
        }

        // The name field starts with a default name that the first key replaces; Enter is left
        // to the dialog; backspace removes the last character and is reported as key 8 (Buy.cs).
        [Fact]
        public void TextInputEditsItsTextWhileFocused()
        {
            var input = new fgTextInput();
            input.SetText("Player", true);
            Type(input, 'x');
            Assert.Equal("Player", input.GeneratedText);
            input.SetFocus(true);
            Type(input, '\r', Keys.Enter);
            Assert.Equal("Player", input.GeneratedText);
            foreach (char c in "Bob")
                Type(input, c);
            Type(input, '\b', Keys.Back);
            Assert.Equal("Bo", input.GeneratedText);
            Assert.Equal(8, input.LastKeyHandled);
            input.GenerateText(null);
            Assert.Equal("Bo", input.GeneratedText);
        }
    }

    /// The framework's parts that need the running game: the start screen and the drawing helpers.
    [Collection("Game")]
    public class FrameworkGameTests
    {
        readonly GameHost _game;

        public FrameworkGameTests(GameHost game)
        {
            _game = game;
        }

        class PressStart : fgGMPressStart
        {
            public bool Ready;
            public EStates State { get { return _cur_state; } }
            public override bool PreResLoadingDone() { return Ready; }
        }

        // A start screen whose first resources are not ready waits, then loads the rest once they are.
        [Fact]
        public void PressStartLoadsOnceItsFirstResourcesAreReady()
        {
            _game.Do(() =>
            {
                fgContentLoader loader = fgGMPressStart.ContentLoader;
                fgGMPressStart.ContentLoader = null;
                PressStart screen = new PressStart();
                GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1));
                screen.Update(frame, false, false);
                Assert.Equal(fgGMPressStart.EStates.PRE_RES_LOADING, screen.State);
                screen.Ready = true;
                screen.Update(frame, false, false);
                Assert.Equal(fgGMPressStart.EStates.ALL_RES_LOADING, screen.State);
                fgGMPressStart.ContentLoader = loader;
            });
        }

        // The debug cube and a vertex list draw on the back buffer, with a stock state bound.
        [Fact]
        public void DebugDrawingDrawsOnTheBackBuffer()
        {
            _game.Do(() =>
            {
                fgDraw.Get.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                DebugCube.Draw(Vector3.Zero, Color.Red, 1);
                VertexPositionColorTexture[] triangle = { new(Vector3.Zero, Color.Red, Vector2.Zero), new(Vector3.UnitX, Color.Red, Vector2.Zero), new(Vector3.UnitY, Color.Red, Vector2.Zero) };
                fgDraw.Get.DrawVertices(PrimitiveType.TriangleList, triangle, fgDraw.Get.BasicEffect);
            });
        }
    }
}
