/*
 * Shows a vertical carousel of level screenshots inside a menu dialog and lets the player pick one
 * to play. Five screen slots hold offsets from the current selection. When the selection moves,
 * Update sets a direction and runs a timer, and DrawCallback blends each slot toward a
 * neighbouring slot so the images slide. Meanwhile the dialog's text fades out, switches to the
 * target level's details at the halfway point and fades back in. UICallback turns dialog messages
 * into arrow clicks, a return to the main menu, or the chosen level id for the game mode.
 */
using velralix;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace telvavo
{
    public class GMLevelSelect : fgGameMode
    {
        const int LEVELS_ON_SCREEN = 5;
        const float TRANSITION_DURATION = 0.25f;

        fgMenuDialog _level_select;

        Texture2D _borders;
        int _selection;
        Texture2D[] _levels;
        float _transition_timer;
        /// <summary>
        /// Zero when idle, +1 while sliding toward the next level, -1 toward the previous;
        /// _selection keeps the old value until the slide is committed.
        /// </summary>
        int _direction;

        bool IsMultiplayer { get { return fgPlayers.IsMultiplayer; } }
        int NbLevels
        {
            get
            {
                // Multiplayer lists six entries, the first being the random level.
                return IsMultiplayer ? 6 : Globals.NB_SOLO_LEVELS;
            }
        }

        public GMLevelSelect()
        {
            // Slot 4 is the centred current level at full size; slots 2 and 3 show the previous
            // and next level at half size and partial alpha; slots 0 and 1 hold the levels two
            // away at zero scale and alpha so they can grow in during a slide. The Plus and Minus
            // fields name the slot each one moves to when the selection heads to the next or
            // previous level, and -1 marks a slot that leaves the screen.
            SSPositions[0] = new SSPosition()
            {
                LevelIndex = -2,
                    Pos = new Vector2(-100, -220),
                    Scale = 0.0f,
                    Color = new Color(255, 255, 255, 0),
                    InterpolatedScreenDirPlus = -1,
                    InterpolatedScreenDirMinus = 2
            };

            SSPositions[1] = new SSPosition()
            {
                LevelIndex = 2,
                    Pos = new Vector2(-100, 220),
                    Scale = 0.0f,
                    Color = new Color(255, 255, 255, 0),
                    InterpolatedScreenDirPlus = 3,
                    InterpolatedScreenDirMinus = -1
            };

            SSPositions[2] = new SSPosition()
            {
                LevelIndex = -1,
                    Pos = new Vector2(-50, -180),
                    Scale = 0.5f,
                    Color = new Color(255, 255, 255, 102),
                    InterpolatedScreenDirPlus = 0,
                    InterpolatedScreenDirMinus = 4
            };

            SSPositions[3] = new SSPosition()
            {
                LevelIndex = 1,
                    Pos = new Vector2(-50, 180),
                    Scale = 0.5f,
                    Color = new Color(255, 255, 255, 102),
                    InterpolatedScreenDirPlus = 4,
                    InterpolatedScreenDirMinus = 1
            };

            SSPositions[4] = new SSPosition()
            {
                LevelIndex = 0,
                    Pos = new Vector2(0, 0),
                    Scale = 1.0f,
                    Color = Color.White,
                    InterpolatedScreenDirPlus = 2,
                    InterpolatedScreenDirMinus = 3
            };
        }

        // attributes
        Rectangle SourceUV, SourceUVBorders;
        Vector2 TextureHalfSize, TextureHalfSizeBorders;

        class SSPosition
        {
            public Vector2 Pos = new Vector2(0, 0);
            public Color Color = Color.White;
            public float Scale = 1.0f;

            public int LevelIndex;
            public int InterpolatedScreenDirPlus;
            public int InterpolatedScreenDirMinus;

            /// <summary>
            /// Keeps the source slot's level offset while blending position, colour and scale, so
            /// the same level image travels from its slot toward the destination as val goes from 0
            /// to 1.
            /// </summary>
            public static SSPosition Lerp(float val, SSPosition src, SSPosition dst)
            {
                return new SSPosition()
                {
                    LevelIndex = src.LevelIndex,
                        InterpolatedScreenDirMinus = src.InterpolatedScreenDirMinus,
                        InterpolatedScreenDirPlus = src.InterpolatedScreenDirPlus,
                        Pos = fgMath.Lerp(val, 0.0f, 1.0f, src.Pos, dst.Pos),
                        Color = Color.Lerp(src.Color, dst.Color, val),
                        Scale = fgMath.Lerp(val, 0.0f, 1.0f, src.Scale, dst.Scale)
                };
            }
        }

        SSPosition[] SSPositions = new SSPosition[LEVELS_ON_SCREEN];
        /// <summary>
        /// Screen point the slot positions are added to: 220 pixels right of the title safe area's
        /// left edge, at its vertical centre.
        /// </summary>
        Vector2 CenterPosition = new Vector2(fgGame.TitleSafeArea.X + 220, fgGame.TitleSafeArea.Center.Y);

        public override void LoadContent()
        {
            _levels = new Texture2D[NbLevels];

            string dlg_name = IsMultiplayer ? "dlg/LevelSelectMulti" : "dlg/LevelSelect";
            dlg_name += "PC";

            _level_select = Content.Load<fgMenuDialog>(dlg_name);
            _level_select.LoadContent();

            _level_select.DrawCallback = new fgMenuDialogDrawCbk(DrawCallback);

            for(int i = 0; i < NbLevels; ++i)
            {
                // Entries without a screenshot name keep a null texture, and DrawCallback then
                // draws only the border for them.
                string screen_shot = LevelScreenShot(i);
                if(screen_shot != null)
                    _levels[i] = fgGame.Get.TryLoadContent<Texture2D>(Content, screen_shot);
            }

            _borders = Content.Load<Texture2D>("levels_ss/level_select_borders");

            // go to the first uncompleted level
            if(!IsMultiplayer)
            {
                // Starts on the first level the save marks as not completed; if all are completed
                // the selection keeps its current value.
                for(int i = 0; i < Game1.Get.Save.Levels.Length; ++i)
                {
                    if(!Game1.Get.Save.Levels[i].Completed)
                    {
                        _selection = i;
                        break;
                    }
                }
            }
            else
                _selection = 0;
            _FillVars(_selection);

            // Every screenshot is drawn with the first one's size, so that texture must have
            // loaded.
            SourceUV = new Rectangle(0, 0, _levels[0].Width, _levels[0].Height);
            SourceUVBorders = new Rectangle(0, 0, _borders.Width, _borders.Height);
            TextureHalfSize = new Vector2(_levels[0].Width, _levels[0].Height) * 0.5f;
            TextureHalfSizeBorders = new Vector2(_borders.Width, _borders.Height) * 0.5f;

            base.LoadContent();
        }

        public string LevelScreenShot(int i)
        {
            // Solo entry i uses i + 1, so 0 gives levels_ss/01; in multiplayer entry 0 is the
            // random level, entry 3 gives levels_ss/M03, and indices past NB_DUO_LEVELS have no
            // screenshot.
            if(!IsMultiplayer)
                return "levels_ss/" + string.Format("{0:d2}", i + 1);

            if(i > Globals.NB_DUO_LEVELS)
                return null;

            if(i == 0)
                return "levels_ss/random";

            return "levels_ss/M" + string.Format("{0:d2}", i);
        }

        /// <summary>
        /// Set by UICallback when the on-screen arrows are clicked, and kept until Update can start
        /// a slide in that direction.
        /// </summary>
        bool _down_clicked;
        bool _up_clicked;

        public override void UnloadContent()
        {
            if(_level_select.IsOpen)
                _level_select.Close();

            base.UnloadContent();
        }

        public override void Update(GameTime gameTime,
            bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if(IsExiting)
                return;

            // The dialog is reopened whenever it is found closed, so it stays on screen while this
            // mode runs.
            if(!_level_select.IsOpen)
                _level_select.Open(UICallback);

            fgMenuButton up = _level_select.FindButtonByMessage("up");
            fgMenuButton down = _level_select.FindButtonByMessage("down");

            // Tests the level after the slide's target, so a press mid-slide can go one further;
            // from level 2 sliding down, level 4 must exist.
            if(_selection + 1 + _direction < NbLevels)
            {
                down.Visible = true;
                // A fresh press acts even mid-slide: adding _direction commits the slide in
                // progress, then a new one starts from zero. A held key or clicked arrow only
                // starts a slide when idle, so holding scrolls about one level per
                // TRANSITION_DURATION.
                if(fgInterface.DownIsPressed() || fgInterface.RightIsPressed()
                    || ((fgInterface.DownIsDown() || fgInterface.RightIsDown() || _down_clicked) && _direction == 0))
                {
                    _down_clicked = false;
                    _selection += _direction;
                    _transition_timer = 0.0f;
                    _direction = 1;
                }
            }
            else
                down.Visible = false;

            // Mirror of the down case, aiming at the level before the slide's target.
            if(_selection + _direction - 1 >= 0)
            {
                up.Visible = true;
                if(fgInterface.UpIsPressed() || fgInterface.LeftIsPressed()
                    || ((fgInterface.UpIsDown() || fgInterface.LeftIsDown() || _up_clicked) && _direction == 0))
                {
                    _up_clicked = false;
                    _selection += _direction;
                    _transition_timer = 0.0f;
                    _direction = -1;
                }
            }
            else
                up.Visible = false;

            if(_direction != 0)
            {
                _transition_timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                // The timer is left at or above the duration after the commit, which DrawCallback
                // reads as text fully faded back in.
                if(_transition_timer >= TRANSITION_DURATION)
                {
                    _selection += _direction;
                    _direction = 0;
                }
            }
        }

        void DrawCallback(fgMenuDialog md, SpriteBatch sb, Vector2 pos, byte alpha)
        {
            // transition
            float normalized_trans_timer = _transition_timer / TRANSITION_DURATION;
            // The eased 0 to 1 progress drives the image slide; SmoothStep clamps values past 1
            // left after a slide.
            float smoothed_trans_timer = MathHelper.SmoothStep(0.0f, 1.0f, normalized_trans_timer);

            for(int i = 0; i < LEVELS_ON_SCREEN; ++i)
            {
                SSPosition pos_to_render = null;
                // When idle each slot is drawn at rest; while sliding, slots with no destination
                // in that direction are skipped and the rest are blended toward theirs.
                if(_direction == 0)
                {
                    pos_to_render = SSPositions[i];
                }
                else if(_direction == -1)
                {
                    if(SSPositions[i].InterpolatedScreenDirMinus == -1)
                        continue;

                    pos_to_render = SSPosition.Lerp(smoothed_trans_timer,
                        SSPositions[i], SSPositions[SSPositions[i].InterpolatedScreenDirMinus]);
                }
                else if(_direction == 1)
                {
                    if(SSPositions[i].InterpolatedScreenDirPlus == -1)
                        continue;

                    pos_to_render = SSPosition.Lerp(smoothed_trans_timer,
                        SSPositions[i], SSPositions[SSPositions[i].InterpolatedScreenDirPlus]);
                }

                // Slot offset plus selection gives the level shown, e.g. with selection 3 slot 2
                // shows level 2; offsets outside the list draw nothing, not even a border.
                int level_idx = pos_to_render.LevelIndex + _selection;
                if(level_idx >= 0 && level_idx < NbLevels)
                {
                    if(_levels[level_idx] != null)
                    {
                        // Subtracting the scaled half size keeps each image centred on its slot
                        // point at any scale.
                        fgDraw.DrawCenteredRotatedScaled(sb, _levels[level_idx],
                            SourceUV,
                            pos_to_render.Pos - TextureHalfSize * pos_to_render.Scale + CenterPosition,
                            0.0f, Vector2.Zero, pos_to_render.Scale, pos_to_render.Color
                        );
                    }

                    fgDraw.DrawCenteredRotatedScaled(sb, _borders,
                        SourceUVBorders,
                        pos_to_render.Pos - TextureHalfSizeBorders * pos_to_render.Scale + CenterPosition,
                        0.0f, Vector2.Zero, pos_to_render.Scale, pos_to_render.Color
                    );
                }
            }

            // Text alpha falls to 0 over the first half of the slide and rises back to 1 over the
            // second; a quarter of the way through it is 0.5.
            _SetTextAlpha(1.0f - (normalized_trans_timer < 0.5f
                    ? MathHelper.SmoothStep(0.0f, 1.0f, normalized_trans_timer * 2.0f)
                    : MathHelper.SmoothStep(1.0f, 0.0f, (normalized_trans_timer - 0.5f) * 2.0f))
            );
            // Before the midpoint the text describes the current level, after it the target level,
            // so the swap happens while the text is invisible.
            if(normalized_trans_timer < 0.5f)
            {
                _FillVars(_selection);
            }
            else
            {
                _FillVars(_selection + _direction);
            }

            // Prints the selection and eased progress as debug text every frame.
            fgDebug.Get.DrawText(new Vector2(300, 300), _selection + " " + smoothed_trans_timer);
        }

        void _SetTextAlpha(float alpha)
        {
            // Any of these ids the dialog lacks are skipped by the null check below.
            string[] ids = { "LevelNb", "Score", "m_BestScore", "Time", "m_Time", "Shots", "m_Shots", "ObjectsCaught", "m_Caught", "RandomLevel" };
            foreach(string id in ids)
            {
                fgMenuText mt = _level_select.FindItemById(id);
                if(mt != null)
                    mt.SetAlpha(alpha);
            }
        }

        void _FillVars(int level)
        {
            // Variables are rebuilt from scratch so nothing from the previously shown level
            // remains before GenerateTexts.
            _level_select.Variables.Clear();

            if(IsMultiplayer)
            {
                // Multiplayer numbers are not shifted because entry 0 is the random level: entry 3
                // shows 03, matching its M03 screenshot, and entry 0 shows the RandomLevel item
                // instead of a number.
                _level_select.Variables.Add(new fgTextVariables("LevelNb0", string.Format("{0:d2}", level)));
                _level_select.ShowItem("RandomLevel", level == 0);
                _level_select.ShowItem("LevelNb", level != 0);
            }
            else
            {
                // Solo levels show their 1-based number, and the statistics of a level not yet
                // completed appear as --.
                _level_select.Variables.Add(new fgTextVariables("LevelNb0", string.Format("{0:d2}", level + 1)));
                LevelSave ls = Game1.Get.Save.Levels[level];

                _level_select.Variables.Add(new fgTextVariables("m_BestScore", ls.Completed ? ls.best_score.ToString() : "--"));
                _level_select.Variables.Add(new fgTextVariables("m_Time", ls.Completed ? fgGenerics.TimePrettyPrintMS((float)ls.time, false) : "--"));
                _level_select.Variables.Add(new fgTextVariables("m_Shots", ls.Completed ? ls.shots.ToString() : "--"));
                _level_select.Variables.Add(new fgTextVariables("m_Caught", ls.Completed ? string.Format("{0} %", ls.caught_percentage) : "--"));
            }

            _level_select.GenerateTexts();
        }

        public bool UICallback(fgMenuDialog sender, string message)
        {
            if(message == "back")
            {
                fgGame.Get.SetGameModeId(Game1.GAME_MODE_MAINMENU);
                return true;
            }
            else if(message == "vali")
            {
                if(IsMultiplayer)
                {
                    // redirect it to the proper level
                    if(_selection == 0)
                    {
                        // Entry 0 picks a level at random; other entries subtract 1 to skip the
                        // random slot, so entry 1 plays level id 0.
                        GMGame.LevelId = fgMath.RangeRand(0, 4);
                    }
                    else
                        GMGame.LevelId = _selection - 1;
                }
                else
                    GMGame.LevelId = _selection;

                fgGame.Get.SetGameModeId(Game1.GAME_MODE_GAME);

                return true;
            }
            else if(message == "up")
            {
                // Arrow clicks only raise flags; the move itself happens in the next Update.
                _up_clicked = true;
                return true;
            }
            else if(message == "down")
            {
                _down_clicked = true;
                return true;
            }
            else
                return false;
        }
    }
}
