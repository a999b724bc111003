using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using velralix;
using Xunit;

namespace tests
{
    /// The framework's screen and text-input rules.
    public class FrameworkTests
    {
        class Screen : GameScreen
        {
            public bool Unloaded;
            public override void UnloadContent() { Unloaded = true; }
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
}
