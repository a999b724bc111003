using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using telvavo;
using velralix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>
    /// The real game (Game1 as Program starts it) running under the X server on a thread of its own, with a fresh
    /// save folder. Between two frames it waits for the tests: they run code on its thread, let frames pass, and
    /// press mouse buttons and keys through fgInput's state.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        class TestGame : Game1
        {
            public GameHost Host;

            static readonly FieldInfo ShouldExit = typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance);
            public bool ExitAsked;

            /// The time spent waiting for the tests is not game time: each frame is one step, then drawn. A quit
            /// asked for by the game is noted and held back until the tests end.
            protected override void Update(GameTime gameTime)
            {
                Host._BetweenFrames();
                ResetElapsedTime();
                base.Update(new GameTime(gameTime.TotalGameTime, TargetElapsedTime));
                if (!Host._work.IsAddingCompleted && (bool)ShouldExit.GetValue(this))
                {
                    ShouldExit.SetValue(this, false);
                    ExitAsked = true;
                }
            }
        }

        /// After fgInput (update order 10), puts the pressed buttons and keys in its state for this frame.
        class InputScript : GameComponent
        {
            static readonly FieldInfo Mouse = typeof(fgInput).GetField("_mouse_state", BindingFlags.NonPublic | BindingFlags.Instance);
            static readonly FieldInfo Keyboard = typeof(fgInput).GetField("_keyboard_state", BindingFlags.NonPublic | BindingFlags.Instance);
            public ButtonState Left, Right;
            public Keys[] Keys = new Keys[0];

            public InputScript(Game game) : base(game) { UpdateOrder = 11; }

            public override void Update(GameTime gameTime)
            {
                MouseState m = (MouseState)Mouse.GetValue(fgInput.Get);
                Mouse.SetValue(fgInput.Get, new MouseState(m.X, m.Y, m.ScrollWheelValue, Left, ButtonState.Released, Right, ButtonState.Released, ButtonState.Released));
                Keyboard.SetValue(fgInput.Get, new KeyboardState(Keys));
            }
        }

        readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        readonly Thread _thread;
        TestGame _game;
        InputScript _input;
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid());

        public GameHost()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            Environment.SetEnvironmentVariable("ALSOFT_DRIVERS", Environment.GetEnvironmentVariable("ALSOFT_DRIVERS") ?? "null");
            _thread = new Thread(() =>
            {
                _game = new TestGame { Host = this };
                _input = new InputScript(_game);
                _game.Components.Add(_input);
                _game.Run();
            });
            _thread.Start();
            Do(() => { });
        }

        /// True once the game asked to quit (the quit itself is held back).
        public bool ExitAsked { get { return Get(() => _game.ExitAsked); } }

        void _BetweenFrames()
        {
            Action a;
            while (_work.TryTake(out a, Timeout.Infinite) && a != null)
                a();
        }

        /// Runs the action on the game's thread between two frames.
        public void Do(Action action)
        {
            Get<object>(() => { action(); return null; });
        }

        public T Get<T>(Func<T> f)
        {
            if (Thread.CurrentThread == _thread)
                return f();
            T result = default(T);
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                _work.Add(() =>
                {
                    try { result = f(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                if (!done.Wait(TimeSpan.FromSeconds(120)))
                    throw new TimeoutException("the game stopped running");
            }
            error?.Throw();
            return result;
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; ++i)
                _work.Add(null);
            Do(() => { });
        }

        /// Lets frames pass until the condition, read on the game's thread, holds (at most the given game time).
        public bool WaitFor(Func<bool> condition, float seconds = 10)
        {
            for (int i = 0; i < seconds * 60; i += 5)
            {
                if (Get(condition))
                    return true;
                Frames(5);
            }
            return Get(condition);
        }

        /// Closes the open dialogs but those kept; call on the game's thread.
        public static void CloseDialogs(Func<fgMenuDialog, bool> keep = null)
        {
            foreach (fgMenuDialog d in fgInterface.Get.Dialogs.Where(d => d.IsOpen && (keep == null || !keep(d))).ToList())
                d.Close();
        }

        /// The game mode on the given level, entered directly, with no dialog open.
        public void Level(int level, bool multi = false)
        {
            Do(() =>
            {
                CloseDialogs();
                GMGame.LevelId = level;
                fgGame.Get.SetGameModeId(Game1.GAME_MODE_GAME);
            });
            Assert.True(WaitFor(() => GMGame.Get != null && fgGame.Get.GameMode == GMGame.Get, 30));
            Do(() =>
            {
                CloseDialogs();
                if (multi) fgPlayers.SetMulti(); else fgPlayers.ResetDefault();
                GMGame.Get.LoadLevel(level);
            });
        }

        /// The mouse on a point of the 1280x720 screen, then the left (or right) button down for one frame.
        public void Click(float x, float y, bool right = false)
        {
            MoveMouse(x, y);
            Do(() => { if (right) _input.Right = ButtonState.Pressed; else _input.Left = ButtonState.Pressed; });
            Frames(1);
            Do(() => { _input.Left = _input.Right = ButtonState.Released; });
            Frames(2);
        }

        public void MoveMouse(float x, float y)
        {
            Do(() =>
            {
                Matrix m = Resolution.GetTransformationMatrix();
                Mouse.SetPosition((int)(x * m.M11 + Resolution.Viewport.X), (int)(y * m.M22 + Resolution.Viewport.Y));
            });
            Frames(2);
        }

        public void Press(params Keys[] keys)
        {
            Do(() => _input.Keys = keys);
            Frames(1);
            Do(() => _input.Keys = new Keys[0]);
            Frames(2);
        }

        public void Dispose()
        {
            _work.Add(() => { _work.CompleteAdding(); _game.Exit(); });
            _thread.Join(TimeSpan.FromSeconds(30));
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameHost>
    {
    }
}
