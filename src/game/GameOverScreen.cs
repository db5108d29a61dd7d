/*
 * Shows the end-of-game screen and returns to the menu on Enter or Escape. Draw stacks text lines
 * down the screen, and each DrawCenteredText call returns its line height so the next line starts
 * below it. Cooperative and single-player modes show the clear time or a death message, and
 * deathmatch shows the winner. LoadContent must run before Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace asteroids.game
{
    class GameOverScreen
    {
        private readonly AsteroidsGame Game;
        private SpriteBatch spriteBatch;
        private SpriteFont font;

        public GameOverScreen(AsteroidsGame game)
        {
            Game = game;
        }

        public void SetStats(AsteroidsGame.GameOptions.GameMode mode, bool victory, TimeSpan timeTaken) {}

        public void LoadContent() {
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            font = Game.Content.Load<SpriteFont>("fonts/hud");
        }

        public void Update(GameTime gameTime) {
            // Tests whether a key is down rather than newly pressed, so a key still held from
            // gameplay also triggers it.
            if (Keyboard.GetState().IsKeyDown(Keys.Enter) || Keyboard.GetState().IsKeyDown(Keys.Escape)) {
                Game.ShowMenu();
            }
        }

        public void Draw(GameTime gameTime) {
            float screenHeight = Game.GraphicsDevice.PresentationParameters.BackBufferHeight;

            spriteBatch.Begin();

            float dY;
            switch (Game.Options.Mode)
            {
                case AsteroidsGame.GameOptions.GameMode.SINGLE_PLAYER:
                case AsteroidsGame.GameOptions.GameMode.SINGLE_SHIP_COOP:
                case AsteroidsGame.GameOptions.GameMode.SPLITSCREEN_COOP:
                    bool won = Game.GetAsteroidsDestroyedPercent() >= Game.Options.AsteroidsDestroyedWinPercentage;
                    // A win shows more lines, so it starts higher: at a screen height of 720 it
                    // starts at 216 instead of 288.
                    dY = won ? (screenHeight * 0.3f) : (screenHeight * 0.4f);
                    if (won)
                    {
                        dY += DrawCenteredText("YOU TOOK", dY, Color.White) + 12;
                        dY += DrawCenteredText(Game.GameTimer.Elapsed.ToString(@"mm\:ss\.ff"), dY, Color.White) + 12;
                        dY += DrawCenteredText("TO DESTROY THE ASTEROIDS", dY, Color.White) + 42;
                        dY += DrawCenteredText("you are amazing, have my children", dY, Color.CornflowerBlue);
                    }
                    else
                    {
                        dY += DrawCenteredText("YOU DIED", dY, Color.Red) + 60;
                        dY += DrawCenteredText("you suck", dY, Color.CornflowerBlue);
                    }
                    break;
                case AsteroidsGame.GameOptions.GameMode.SPLITSCREEN_DEATHMATH:
                    // Player numbers are 1-based; GetDMVictor returns -1 when no player qualifies,
                    // and that value is printed as it is.
                    int victorID = GetDMVictor();
                    dY = screenHeight * 0.4f;
                    dY += DrawCenteredText("PLAYER " + victorID + " WON", dY, Color.White) + 60;
                    dY += DrawCenteredText("EVERYONE ELSE WAS TERRIBLE", dY, Color.CornflowerBlue);
                    break;
            }
            // Drawn for every mode, including modes with no case above, 60 pixels above the bottom
            // edge.
            DrawCenteredText("PRESS ENTER TO CONTINUE", screenHeight - 60, Color.Yellow);

            spriteBatch.End();
        }

        private int GetDMVictor() {
            for (int i = 0; i < Game.Players.Length; i++) {
                // The first player in array order with zero or more lives left wins, even if later
                // players also qualify.
                if(Game.Players[i].LivesRemaining >= 0) {
                    return i + 1;
                }
            }
            return -1;
        }

        private float DrawCenteredText(string text, float y, Color color) {
            float screenWidth = Game.GraphicsDevice.PresentationParameters.BackBufferWidth;
            Vector2 size = font.MeasureString(text);
            // Centered horizontally only, with y as the top of the text. With a 1280-pixel width
            // and 200-pixel-wide text, x is 540.
            spriteBatch.DrawString(font, text, new Vector2((screenWidth - size.X) / 2, y), color);

            return size.Y;
        }
    }
}
