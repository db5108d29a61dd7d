/*
 * Draws the in-game overlay: one ship icon for each remaining life of each player, the elapsed
 * game time centered at the top, and the destroyed percentage centered in the right half.
 * LoadContent must run before Draw to create the batch and load the font and the icon.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace asteroids.game
{
    public class HUD
    {
        private readonly AsteroidsGame Game;
        private SpriteBatch spriteBatch;
        private SpriteFont font;
        private Texture2D shipIcon;

        public HUD(AsteroidsGame game)
        {
            Game = game;
        }

        public void LoadContent()
        {
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            font = Game.Content.Load<SpriteFont>("fonts/hud");
            shipIcon = Game.Content.Load<Texture2D>("shipIcon");
        }

        public void Draw(GameTime time)
        {
            spriteBatch.Begin();

            int width = Game.GraphicsDevice.PresentationParameters.BackBufferWidth;
            int height = Game.GraphicsDevice.PresentationParameters.BackBufferHeight;

            for (int i = 0; i < Game.Players.Length; i++)
            {
                int ICON_SIZE = (int)(width * 0.04f);
                int paddingY = 10;
                // Even-indexed players start at the bottom left and grow rightward; odd-indexed
                // players start at the bottom right and grow leftward.
                Point dest = new Point(i % 2 == 0 ? 10 : width - 10 - ICON_SIZE, height - ICON_SIZE - paddingY);
                Player p = Game.Players[i];
                // At a width of 1280 the icon is 51 pixels wide, so player 2's icons sit at x
                // 1219, 1158, 1097 and so on.
                for (int livesAllocated = 0; livesAllocated < p.LivesRemaining; livesAllocated++)
                {
                    // Icons are ICON_SIZE square and spaced ICON_SIZE plus 10 pixels apart.
                    Rectangle r = new Rectangle(dest.X + (ICON_SIZE + paddingY) * livesAllocated * (i % 2 == 0 ? 1 : -1), dest.Y, ICON_SIZE, ICON_SIZE);
                    spriteBatch.Draw(shipIcon, r, Color.White);
                }
            }

            DrawCenteredText("Time Elapsed", new Rectangle(0, 10, width, height), Color.White);
            string timeElapsed = Game.GameTimer.Elapsed.ToString(@"mm\:ss\.ff");
            // The value sits below the label, one label height plus 14 pixels from the top.
            DrawCenteredText(timeElapsed, new Rectangle(0, (int)font.MeasureString("Time Elapsed").Y + 14, width, height), Color.White);

            // The game reports a fraction: 0.4567 becomes 45.67 and then "45.7%".
            string percentDestroyed = (Game.GetAsteroidsDestroyedPercent() * 100f).ToString("N1") + "%";
            DrawCenteredText(percentDestroyed, new Rectangle(width / 2, 40, width / 2, height), Color.White);

            spriteBatch.End();
        }

        private void DrawCenteredText(string text, Rectangle destRect, Color color)
        {
            Vector2 size = font.MeasureString(text);
            // Centers within destRect's width only; its Y is the top of the text and its height is
            // unused.
            spriteBatch.DrawString(font, text, new Vector2(destRect.X + (destRect.Width - size.X) / 2f, destRect.Y), color);
        }
    }
}
