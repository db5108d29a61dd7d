/*
 * Shows a settings menu of sentence-like rows, each with a list of choices, and turns key presses
 * into a filled-in GameOptions. Left and Right cycle the choice in the cursor row and at once
 * apply that choice's delegate to the shared options object, Up and Down move the cursor, Enter
 * hands that same object to StartGame and Escape exits the game. Update reacts only to keys that
 * became pressed since its previous call, and ResetCursor must run whenever the menu is shown
 * again so that keys still held do not fire at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace asteroids
{
    public class Menu
    {
        /// <summary>
        /// One choice in a row: the text shown and the change it makes to the options.
        /// </summary>
        internal class Option
        {
            public delegate void ApplyDel(AsteroidsGame.GameOptions opt);

            public string name;
            public ApplyDel apply;
            public Option(string n, ApplyDel del)
            {
                name = n;
                if (del != null)
                    apply = del;
            }
        }

        private readonly AsteroidsGame Game;
        private SpriteBatch spriteBatch;
        private SpriteFont font;
        private Dictionary<string, Option[]> menu;
        private int cursorRow;
        /// <summary>
        /// Index of the current choice for each row, all 0 at start; the initial GameOptions values
        /// equal each row's first choice, so the display and the options agree until a key is
        /// pressed.
        /// </summary>
        private int[] selections;

        /// <summary>
        /// One instance lives as long as the menu and is passed to StartGame each time, so choices
        /// carry over between games.
        /// </summary>
        private AsteroidsGame.GameOptions options = new AsteroidsGame.GameOptions();

        public Menu(AsteroidsGame game)
        {
            Game = game;
            menu = new Dictionary<string, Option[]>
            {
                {"The arena is ", new[]{
                    new Option("normal-sized", opt => opt.UniverseScale = 10),
                    new Option("huge", opt => opt.UniverseScale = 20),
                    new Option("tiny", opt => opt.UniverseScale = 5)
                }},
                {"Asteroid collisions should ", new[]{
                    new Option("sometimes cause damage", opt => opt.AsteroidDamagedOnCollisionProb = 0.5f),
                    new Option("always cause damage", opt => opt.AsteroidDamagedOnCollisionProb = 1.0f),
                    new Option("never cause damage", opt => opt.AsteroidDamagedOnCollisionProb = 0f)
                }},
                {"Start with ", new[]{
                    new Option("a fair amount of asteroids", opt => opt.InitialAsteroidCount = 10),
                    new Option("a lot of asteroids", opt => opt.InitialAsteroidCount = 20),
                    new Option("an ungodly amount of asteroids", opt => opt.InitialAsteroidCount = 30),
                    new Option("a handful of asteroids", opt => opt.InitialAsteroidCount = 5)
                }},
                {"When asteroids are destroyed, ", new[]{
                    new Option("power-ups sometimes spawn", opt => opt.SpawnPowerupFromAsteroidChance = 0.3f),
                    new Option("power-ups always spawn", opt => opt.SpawnPowerupFromAsteroidChance = 1f),
                    new Option("nothing happens - power-ups never spawn", opt => opt.SpawnPowerupFromAsteroidChance = 0f)
                }},
                {"The game takes place ", new[]{
                    new Option("in space, of course", opt => opt.SkyboxName = "stars"),
                    new Option("on some water planet", opt => opt.SkyboxName = "deepblue"),
                }},
                {"The game mode is ", new[]{
                    new Option("single-player", opt => opt.Mode = AsteroidsGame.GameOptions.GameMode.SINGLE_PLAYER),
                    new Option("split-screen co-op", opt => opt.Mode = AsteroidsGame.GameOptions.GameMode.SPLITSCREEN_COOP),
                    new Option("split-screen deathmatch", opt => opt.Mode = AsteroidsGame.GameOptions.GameMode.SPLITSCREEN_DEATHMATH),
                    new Option("single-ship co-op (gamepad moves, mouse aims)", opt => opt.Mode = AsteroidsGame.GameOptions.GameMode.SINGLE_SHIP_COOP),
                }}
            };
            selections = new int[menu.Count];
        }

        public void LoadContent()
        {
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            font = Game.Content.Load<SpriteFont>("fonts/hud");
        }
        public void ResetCursor()
        {
            cursorRow = 0;
            // Pretending Escape and Enter were already held means the Escape that left a game, or
            // an Enter still down, is not seen as newly pressed and does not exit or restart right
            // away.
            lastPressedKeys = new Keys[2] { Keys.Escape, Keys.Enter };
        }

        int wrap(int x, int m)
        {
            // C# % keeps the sign of x, so adding m makes it non-negative: wrap(-1, 3) = (-1 % 3 +
            // 3) % 3 = 2.
            return (x % m + m) % m;
        }

        Keys[] lastPressedKeys = new Keys[0];

        public void Update(GameTime gameTime)
        {
            // process keyboard events for the menu
            var pressedKeys = Keyboard.GetState().GetPressedKeys();
            // Except yields keys down now but not down at the last call, giving one event per
            // press.
            var justPressedKeys = pressedKeys.Except(lastPressedKeys);
            lastPressedKeys = pressedKeys;

            // exit the game
            if (justPressedKeys.Contains(Keys.Escape))
            {
                Game.Exit();
                // Returning skips handling any other keys pressed in the same frame.
                return;
            }

            // check to see if the player wants to change the option in the cursor
            int deltaOption = 0;
            if (justPressedKeys.Contains(Keys.Left))
                deltaOption = -1;
            else if (justPressedKeys.Contains(Keys.Right))
                deltaOption = 1;

            if (deltaOption != 0)
            {
                // Rows are addressed by position through ElementAt here and in Draw, so both see
                // the same row for an index. With three choices and the third selected, Right
                // gives wrap(3, 3) = 0, back to the first.
                selections[cursorRow] = wrap(selections[cursorRow] + deltaOption, menu.ElementAt(cursorRow).Value.Length);
                menu.ElementAt(cursorRow).Value[selections[cursorRow]].apply(options);
            }

            // check to see if the player wants to swap rows
            if (justPressedKeys.Contains(Keys.Up))
                cursorRow = wrap(cursorRow - 1, selections.Length);
            else if (justPressedKeys.Contains(Keys.Down))
                cursorRow = wrap(cursorRow + 1, selections.Length);

            // continue to game if we want to
            if (justPressedKeys.Contains(Keys.Enter))
            {
                Game.StartGame(options);
            }
        }

        static readonly string[] garbage = new string[] {
            "arrow keys to select", "WASD/shift/space fly\nwhen in-game",
            "gamepad is player 2", "it's 3am", "i should do my taxes", "sleep in late",
            "skip your classes", "insult passerby", "disobey your parents",
            "steal from the elderly", "kidnap children",
            "give me an A on this project"
        };

        public void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();

            var view = Game.GraphicsDevice.PresentationParameters;
            float vw = view.BackBufferWidth;
            float vh = view.BackBufferHeight;

            // Each tip stays six seconds and the list repeats; with 12 entries, 75 seconds gives
            // 75 / 6 = 12, and 12 % 12 = 0.
            int garbageIndex = (int)(gameTime.TotalGameTime.TotalSeconds / 6) % garbage.Length;
            // Scale pulses between 0.95 and 1.05.
            float garbageScale = 1 + (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds*3) * 0.05f;
            var garbageBox = font.MeasureString(garbage[garbageIndex]) * 1.05f;
            // Placed at the top right, pulled in by 5% more than the text width, and tilted 20
            // degrees.
            spriteBatch.DrawString(font, garbage[garbageIndex], new Vector2(vw-garbageBox.X, garbageBox.Y-10), Color.Yellow, Util.ToRadians(20), Vector2.Zero, garbageScale, SpriteEffects.None, 0);

            float xMargin = 30;
            float yMargin = 30;
            float yOff = yMargin;

            // draw each option row with its current choice
            for (int i = 0; i < menu.Count; i++)
            {
                var choiceKv = menu.ElementAt(i);
                var key = choiceKv.Key;
                var value = choiceKv.Value[selections[i]].name;
                if (i == cursorRow)
                    value = "<" + value + ">.";
                else
                    value += ".";

                var valueColor = (i == cursorRow) ? Color.Yellow : Color.White;

                // draw a menu row
                spriteBatch.DrawString(font, key, new Vector2(xMargin, yOff), Color.White);
                // The choice starts where the label ends, measured with the same font.
                spriteBatch.DrawString(font, value, new Vector2(xMargin + font.MeasureString(key).X, yOff), valueColor);

                yOff += 30;
            }

            // tell player how to launch the game
            var pressEnter = "PRESS ENTER TO BEGIN";
            var box = font.MeasureString(pressEnter);
            // Centered horizontally, 30 pixels above the bottom edge.
            spriteBatch.DrawString(font, pressEnter, new Vector2((vw - box.X) / 2, vh - box.Y - 30), Color.CornflowerBlue);
        
            // stupid scrolling text
            if (gameTime.TotalGameTime.TotalSeconds > garbage.Length*6)
            {
                var credits = "made by Jordan Sample";
                // Shown after one full pass of the tips, 72 seconds; the x position runs from -vw
                // to just under vw and wraps every 2 / 0.06, about 33 seconds.
                spriteBatch.DrawString(font, credits, new Vector2(-vw + (float)(gameTime.TotalGameTime.TotalSeconds*vw*0.06f)%(vw*2), vh*0.8f), Color.Beige);
            }

            spriteBatch.End();
        }
    }
}
