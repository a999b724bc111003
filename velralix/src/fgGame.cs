using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using System.IO;

namespace velralix
{
#if WINDOWS || XBOX
   /// <summary>
   /// This is the main class for velralix.
   /// </summary>
   public abstract class fgGame : Game
   {
      public const int ScreenWidth = 1280;
      public const int ScreenHeight = 720;

      private static Rectangle _screen_size = new Rectangle( 0, 0, ScreenWidth, ScreenHeight );

      private GraphicsDeviceManager _graphics;

      private SpriteBatch _sprite_batch;

      public GameTime GameTime;

      private static Rectangle _title_safe_area;

      protected ScreenManager _screen_manager;

      public StringBuilder StringBuilder = new StringBuilder( 128, 128 );

      public bool ClearScreen = true;

      #region Renderer & game modes

      private static fgGame _p_this = null;

      public bool RenderInTarget;

      private bool _start_pressed = false;
      private PlayerIndex _default_player;

      private int _game_mode_id = -1;
      private int _new_game_mode_id = -1;
      private fgGameMode _game_mode = null;

      private float _elapsed_time;
      private int _frame_counter;
      private int _fps;

      public bool DisplayFPS = false;
      #endregion

      #region Language

      public static bool UseGlobalContentManager = true;

      public abstract string GetString(string str);
      #endregion

      public abstract fgGameMode CreateGameMode( int gmid );

      public abstract string Patate();
      public abstract string Beurre();

      public abstract string GetNickName();
      public abstract string GetName();

      #region Getters
      public GraphicsDeviceManager GraphicsDeviceManager { get { return _graphics; } }

      public SpriteBatch SpriteBatch { get { return _sprite_batch; } }

      public static Rectangle TitleSafeArea { get { return _title_safe_area; } }

      public static Rectangle ScreenSize { get { return _screen_size; } }

      public static fgGame Get { get { return _p_this; } }

      public ScreenManager ScreenManager { get { return _screen_manager; } }

      public int GameModeId { get { return _game_mode_id; } }

      public int NewGameModeId { get { return _new_game_mode_id; } }

      public fgGameMode GameMode { get { return _game_mode; } }

      public bool StartPressed { get { return _start_pressed; } set { _start_pressed = value; } }

      public PlayerIndex DefaultPlayer { get { return _default_player; } }

      #endregion

      public fgGame()
      {
         _p_this = this;

         _graphics = new GraphicsDeviceManager( this );

         Resolution.Init(ref _graphics);
         Resolution.SetVirtualResolution(_screen_size.Width, _screen_size.Height);
         Resolution.SetResolution(_screen_size.Width, _screen_size.Height, false);

         Content.RootDirectory = "Content";

         _graphics.PreferredBackBufferWidth = _screen_size.Width;
         _graphics.PreferredBackBufferHeight = _screen_size.Height;

         _title_safe_area = new Rectangle
         (
            (int)( _screen_size.Width * 0.1f ),
            (int)( _screen_size.Height * 0.1f ),
            (int)( _screen_size.Width * 0.8f ),
            (int)( _screen_size.Height * 0.8f )
         );

         Components.Add( new fgDraw( 200 ) );
         Components.Add( new fgInput( 10 ) );
         Components.Add( new fgAudio( 20 ) );
         Components.Add( new fgPhys( 30 ) );
         Components.Add( new fgParticles( 40 ) );
         Components.Add( new fgSave( 50 ) );

         _screen_manager = new ScreenManager( 1000 );

         Components.Add( _screen_manager );

         Components.Add( new fgProfile( 1001 ) );
         Components.Add( new fgInterface( 180 ) );
         Components.Add( new fgDebug( 300 ) );

         fgInterface.Get.TranslatedTextFromId = GetString;
      }

      ~fgGame()
      {
         _p_this = null;
      }

      public static void Run<T>() where T : fgGame, new()
      {
         using ( T game = new T() )
         {
            game.Run();
         }
      }

      /// <summary>
      /// Allows the game to perform any initialization it needs to before starting to run.
      /// This is where it can query for any required services and load any non-graphic
      /// related content.  Calling base.Initialize will enumerate through any components
      /// and initialize them as well.
      /// </summary>
      protected override void Initialize()
      {
         fgLogger.Log( "fgGame.Initialize" );

         _sprite_batch = new SpriteBatch( _graphics.GraphicsDevice );

         base.Initialize();
      }

      protected override void UnloadContent()
      {
         base.UnloadContent();

         fgLogger.Log( "fgGame.UnloadContent" );

         fgLogger.Save();
      }

      public virtual int GetVersion()
      {
         return 0;
      }

      public virtual string GetVersionSecretID()
      {
         return "";
      }

      public string GetStringVersion()
      {
         int major = GetVersion() / 100;
         int minor = GetVersion() - ( major * 100 );

         return major.ToString() + "." + string.Format( "{0:00}", minor );
      }

      public bool CanBuyGame
      {
         get
         {
            return fgGenerics.PatateAuBeurre( Get.Patate(), Get.Beurre() );
         }
      }

      public virtual bool BasicKeys() { return false; }
      public virtual bool IsTrialMode() { return !fgGenerics.PatateAuBeurre( Get.Patate(), Get.Beurre() ); }

      private void _SetGameMode()
      {
         if ( _new_game_mode_id != _game_mode_id )
         {
            bool can_create = false;

            if ( _game_mode != null )
            {
               if ( !_game_mode.IsExiting )
               {
                  _game_mode.Exit();
               }

               if ( ScreenManager.GetScreens().Contains( _game_mode ) == false )
               {
                  can_create = true;
               }
            }
            else
            {
               can_create = true;
            }

            if ( can_create )
            {
               _game_mode_id = _new_game_mode_id;
               if ( _game_mode_id != -1 )
               {
                  _game_mode = CreateGameMode( _game_mode_id );
                  ScreenManager.AddScreen( _game_mode, null );
               }
               else
               {
                  Get.Exit();
               }
            }
         }
      }

      public void SetGameModeId( int id )
      {
         _new_game_mode_id = id;
      }

      public T TryLoadContent<T>( string resource_name )
      {
         return TryLoadContent<T>( Content, resource_name );
      }

      public T TryLoadContent<T>( ContentManager content, string resource_name )
      {
         try
         {
            return content.Load<T>( resource_name );
         }
         catch ( ContentLoadException )
         {
            return default( T );
         }
      }

      public int FPS { get { return _fps; } }

      protected override void Update( GameTime gameTime )
      {
         ProfInfo pi = fgProfile.Get.BeginProf( "Game.U" );

         if ( !_start_pressed )
         {
            if ( fgInput.Get.IsAOrStartPressed( ref _default_player ) )
            {
               _start_pressed = true;
            }
         }

         _SetGameMode();

         GameTime = gameTime;
         base.Update( gameTime );

         pi.EndProf();
      }

      protected override void Draw( GameTime gameTime )
      {
         ProfInfo pi = fgProfile.Get.BeginProf( "Game.D" );

         float delta_time = (float)gameTime.ElapsedGameTime.TotalSeconds;

         fgDraw.Get.BackBuffer = null;

         bool take_screenshot = false;
         RenderTarget2D render_target = null;

         if ( fgInput.Get.IsKeyPressed( Keys.PrintScreen ) || RenderInTarget )
         {
            if ( !RenderInTarget )
            {
               take_screenshot = true;
            }

            render_target = new RenderTarget2D
            (
               GraphicsDevice,
               GraphicsDevice.PresentationParameters.BackBufferWidth,
               GraphicsDevice.PresentationParameters.BackBufferHeight
            );

            fgDraw.Get.BackBuffer = render_target;
         }

         GraphicsDevice.SetRenderTarget( fgDraw.Get.BackBuffer );

         if ( ClearScreen )
         {
            Resolution.ClearScreenAndSetViewport();
         }

         // Draw screens
         base.Draw( gameTime );

         for ( int i = 0; i < Components.Count; ++i )
         {
            fgLib fg_comp = Components[i] as fgLib;
            if ( fg_comp != null )
            {
               fg_comp.PostDraw( delta_time );
            }
         }

         fgInterface.Get.DrawCursor();

         _elapsed_time += (float)gameTime.ElapsedGameTime.TotalSeconds;

         if ( _elapsed_time > 1.0f )
         {
            _elapsed_time -= 1.0f;
            _fps = _frame_counter;
            _frame_counter = 0;
         }

         _frame_counter++;

         pi.EndProf();

         fgProfile.Get.ProfileDraw( delta_time );

         if ( take_screenshot || RenderInTarget )
         {
            GraphicsDevice.SetRenderTarget( null );

            if ( take_screenshot )
            {
               SpriteBatch sprite_batch = fgGame.Get.SpriteBatch;
               sprite_batch.Begin();
               sprite_batch.Draw( render_target, Vector2.Zero, Color.White );
               sprite_batch.End();

               int x = 1;
               while ( File.Exists( "screenshot" + string.Format( "{0:00}", x ) + ".png" ) == true )
               {
                  x++;
               }

               using ( Stream stream = File.OpenWrite( "screenshot" + string.Format( "{0:00}", x ) + ".png" ) )
               {
                  render_target.SaveAsPng( stream, render_target.Width, render_target.Height );
               }
            }
         }

         // The target is made again on the next frame that needs one.
         if ( render_target != null )
         {
            render_target.Dispose();
         }
      }

      public virtual void DebugDraw()
      {
         if ( DisplayFPS )
         {
            fgGame.Get.StringBuilder.Length = 0;
            fgGame.Get.StringBuilder.ConcatFormat( "FPS: {0:00}\nMem: {1}kb", fgGame.Get.FPS, (int)( GC.GetTotalMemory( false ) / 1024 ) );

            fgDebug.Get.DrawText( new Vector2( 3.0f, ScreenHeight - 41 ), fgGame.Get.StringBuilder, Color.Black );
            fgDebug.Get.DrawText( new Vector2( 2.0f, ScreenHeight - 42 ), fgGame.Get.StringBuilder, Color.White );
         }
      }

      public bool IsPaused()
      {
         return false;
      }
   }
#endif

   public class ProfInfo
   {
      public string ThreadName = "";
      
      public float _frame_start_ms;
      public float _frame_end_ms;

      public float _smooth_frame_start_ms;
      public float _smooth_frame_end_ms;

      public int _depth;

      public ProfInfo()
      {
         Reset();
      }

      public void Reset()
      {
         _frame_start_ms = -1.0f;
         _frame_end_ms = 0.0f;
      }

      public bool IsReset { get { return _frame_start_ms < 0.0f; } }

      public void Start()
      {
         _depth = fgProfile.Get.CurDepth;
         fgProfile.Get.CurDepth++;
         
         if ( !fgProfile.Get.Stopwatch.IsRunning )
         {
            fgProfile.Get.Stopwatch.Reset();
            fgProfile.Get.Stopwatch.Start();
         }

         _frame_start_ms = ( fgProfile.Get.Stopwatch.ElapsedTicks / (float)System.Diagnostics.Stopwatch.Frequency ) * 1000.0f;
      }

      public void EndProf()
      {
         if ( !fgProfile.Get.Enabled )
         {
            return;
         }

         fgProfile.Get.CurDepth--;

         _frame_end_ms = ( fgProfile.Get.Stopwatch.ElapsedTicks / (float)System.Diagnostics.Stopwatch.Frequency ) * 1000.0f;

         _smooth_frame_start_ms = 0.95f * _smooth_frame_start_ms + ( 1.0f - 0.95f ) * _frame_start_ms;
         _smooth_frame_end_ms = 0.95f * _smooth_frame_end_ms + ( 1.0f - 0.95f ) * _frame_end_ms;
      }
   }

   public class fgProfile : fgLib
   {
      private static fgProfile _this;

      public static fgProfile Get { get { return _this; } }

      public int CurDepth;

      public Dictionary<string, ProfInfo> Dict = new Dictionary<string, ProfInfo>( 64 );

      public bool Light = true;

      public System.Diagnostics.Stopwatch Stopwatch = new System.Diagnostics.Stopwatch();
      private System.Diagnostics.Stopwatch TotalStopwatch = new System.Diagnostics.Stopwatch();

      private ProfInfo _dummy_pi = new ProfInfo();

      public float ScreenWidth = 1000.0f / 45.0f;

      private float this_frame_time = 1.0f/10.0f;

      public fgProfile( int uo )
         : base( uo )
      {
         _this = this;

         Enabled = false;
      }

      public ProfInfo BeginProf( string name )
      {
         if ( Get.Enabled )
         {
            ProfInfo pi = new ProfInfo();
            pi.ThreadName = System.Threading.Thread.CurrentThread.Name;

            bool loop = false;

            do
            {
               if ( Dict.ContainsKey( name ) )
               {
                  pi = Dict[ name ];
               }
               else
               {
                  Dict.Add( name, pi );

                  loop = false;
               }
            } while ( loop );

            pi.Start();

            return pi;
         }

         return _dummy_pi;
      }

      public void ProfileDraw( float delta_time )
      {
         if ( !Enabled )
         {
            return;
         }

         Stopwatch.Stop();

         if ( TotalStopwatch.IsRunning )
         {
            TotalStopwatch.Stop();

            this_frame_time = this_frame_time * 0.95f + 0.05f * Stopwatch.ElapsedTicks / (float)System.Diagnostics.Stopwatch.Frequency * 1000.0f;
         }

         TotalStopwatch.Start();

         float screen_width = ScreenWidth; // 22.22f ms

         float _16 = (int)fgMath.Lerp( 1000.0f / 60.0f, 0.0f, screen_width, 0.0f, fgGame.ScreenSize.Width );

         int bar_height = Light ? 2 : 13;
         int bar_height_margin = 1;

         int text_x = 600;

         if ( Enabled )
         {
            int mul = 0;

            int text_plus = 0;

            int text_y = 400; // y du debut des logs

            int ox = 100;

            int top_height = 10;

            int visibles = 0;

            foreach ( KeyValuePair<string, ProfInfo> kv in Dict )
            {
               ProfInfo pi = kv.Value;

               if ( !pi.IsReset )
               {
                  // si la valeure est en dessous de 0.5 ms je masque
                  if ( pi._smooth_frame_end_ms - pi._smooth_frame_start_ms > 0.5f )
                  {
                     visibles++;
                  }
               }
            }

            if ( !Light )
            {
               fgDebug.Get.DrawFillRectangle( new Rectangle( text_x, text_y, 450, visibles * top_height ), Color.White, false );
            }

            foreach ( KeyValuePair<string, ProfInfo> kv in Dict )
            {
               ProfInfo pi = kv.Value;

               mul++;

               if ( pi._smooth_frame_end_ms - pi._smooth_frame_start_ms > 0.5f )
               {
                  string name = kv.Key;

                  if ( pi.ThreadName != null )
                  {
                     name = pi.ThreadName + name;
                  }

                  if ( !pi.IsReset )
                  {
                     Color color = fgGenerics.GetColor( mul );

                     int text_y2 = text_plus * top_height + text_y;

                     float start_ms = pi._smooth_frame_start_ms;
                     float length_ms = pi._smooth_frame_end_ms - pi._smooth_frame_start_ms;

                     int depth = pi._depth;

                     if ( !Light )
                     {
                        string str = string.Format( "{0:00}: {1,-" + ( 25 - depth ) + "}| cur {2,4:00.0} | avg {3,4:00.0} | {4,4:00.0}%",
                           text_plus, name, pi._frame_end_ms - pi._frame_start_ms, length_ms, length_ms * 100.0f / ( 1000.0f / 60.0f ) );
                        for ( ; depth > 0; depth-- )
                        {
                           str = " " + str;
                        }

                        fgDebug.Get.DrawText( new Vector2( text_x, text_y2 ) - new Vector2( 1, 1 ), str, color );
                     }

                     // draw the colored bar

                     Rectangle rect = new Rectangle();

                     // x
                     rect.X = (int)fgMath.Lerp( start_ms, 0.0f, screen_width, 0.0f, fgGame.ScreenSize.Width );
                     rect.Width = (int)fgMath.Lerp( length_ms, 0.0f, screen_width, 0.0f, fgGame.ScreenSize.Width );
                     
                     rect.Y = ox + pi._depth * ( bar_height + bar_height_margin );
                     rect.Height = bar_height;

                     fgDebug.Get.DrawFillRectangle( rect, color * ( Light ? 0.5f : 1.0f ), false );

                     if ( !Light )
                     {
                        string str = text_plus.ToString() + ": " + name;
                        
                        // find how much chars can be displayed without exceeding the bar

                        while ( fgDebug.Get.DebugFont.MeasureString( str ).X > rect.Width )
                        {
                           str = str.Remove( str.Length - 1, 1 );
                        }

                        fgDebug.Get.DrawText( new Vector2( rect.X, rect.Y ), str, Color.Black );
                        fgDebug.Get.DrawText( new Vector2( rect.X - 1, rect.Y - 1 ), str, Color.White );
                     }
                     
                     text_y2 += top_height - 1;
                     
                     text_plus += 1;
                  }
               }
               
               pi.Reset();
            }
            
            // render the total bar
            {
               Rectangle rect = new Rectangle();

               rect.X = 0;
               rect.Width = (int)fgMath.Lerp( this_frame_time, 0.0f, screen_width, 0.0f, fgGame.ScreenSize.Width );
               
               rect.Y = ox - bar_height - bar_height_margin;
               rect.Height = bar_height;

               fgDebug.Get.DrawFillRectangle( rect, Color.WhiteSmoke, false );
            }

            if ( !Light )
            {
               fgDebug.Get.DrawLine( new Vector2( _16, 0.0f ), new Vector2( _16, fgGame.ScreenSize.Height ), Color.Magenta, false );
            }
         }
         else
         {
            foreach ( KeyValuePair<string, ProfInfo> kv in Dict )
            {
               ProfInfo pi = kv.Value;

               pi.Reset();
            }
         }
      }
   }
}
