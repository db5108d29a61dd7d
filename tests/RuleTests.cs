/*
 * xUnit tests that drive one running game through the GameHost fixture shared by the "game"
 * collection. Each test hands lambdas to host.Do to read or change game state, advances with
 * host.Frames, and sends input with host.Xdo or host.Press. Tests start a fresh game with
 * StartGame, so they do not depend on each other's leftover state. Together they check menu
 * defaults, camera projection, debug drawing, ship death and the game-over rules for each mode.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using asteroids.game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using Mode = asteroids.AsteroidsGame.GameOptions.GameMode;
using State = asteroids.AsteroidsGame.GameState;

namespace asteroids.Tests
{
    /// <summary>
    /// The rules and branches that the jobs rest on.
    /// </summary>
    [Collection("game")]
    public class RuleTests
    {
        /// <summary>
        /// Fixture injected by xUnit through the collection, so every test in it drives the same
        /// game instance.
        /// </summary>
        private readonly GameHost host;

        public RuleTests(GameHost host)
        {
            this.host = host;
        }

        [Fact]
        public void Options_DefaultsMatchEachMenuRowsFirstChoice()
        {
            // Reflection reaches two private fields, both named "menu": the game's Menu, then that
            // Menu's dictionary whose values are arrays of Menu.Option.
            var menu = typeof(AsteroidsGame).GetField("menu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Game);
            var rows = (IDictionary)typeof(Menu).GetField("menu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
            var fields = typeof(AsteroidsGame.GameOptions).GetFields();
            foreach (Menu.Option[] row in rows.Values)
            {
                var options = new AsteroidsGame.GameOptions();
                // Applying a row's first choice to fresh defaults must change no public field,
                // which holds only if each row's first choice is the default.
                row[0].apply(options);
                foreach (var field in fields)
                    Assert.Equal(field.GetValue(new AsteroidsGame.GameOptions()), field.GetValue(options));
            }
        }

        [Fact]
        public void Camera_ProjectionFollowsTheFovOption_AndTheFirstFrameDoesNotJump()
        {
            host.Do(g => g.ShowMenu());
            // Moves the pointer inside the window before the game starts; the rotation assert
            // below then shows that this earlier mouse position does not turn the camera on the
            // first frames.
            host.Xdo("mousemove", "--window", "%1", "20", "20");
            host.Frames(3);
            var options = JobTests.Options(1);
            options.FOV = 90;
            host.Do(g => g.StartGame(options));
            host.Frames(3);
            var player = host.Do(g => g.Players[0]);
            // FOV 90 degrees is expected as PiOver2 radians, with near plane 0.01 and far plane
            // 1000.
            Assert.Equal(Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, player.Viewport.AspectRatio, 0.01f, 1000f), player.Camera.Projection);
            Assert.Equal(Quaternion.Identity, host.Do(g => g.Players[0].Camera.Rotation));
        }

        [Fact]
        public void World_DebugDrawShowsTheBodyAheadInPurple()
        {
            host.Do(g => g.StartGame(JobTests.Options(1)));
            // Stops the ship and parks an asteroid 30 units along +Z from it, so it sits at the
            // centre of the debug view.
            host.Do(g => { g.Players[0].Ship.LinearVelocity = Vector3.Zero; JobTests.Place(g.asteroids[0], g.Players[0].Ship.Position + new Vector3(0, 0, 30), Vector3.Zero); });
            host.Frames(2);
            var pixel = host.Do(g =>
            {
                using (var target = new RenderTarget2D(g.GraphicsDevice, 64, 64, false, SurfaceFormat.Color, DepthFormat.Depth24))
                {
                    g.GraphicsDevice.SetRenderTarget(target);
                    g.GraphicsDevice.Clear(Color.Black);
                    g.World.DebugDraw();
                    g.GraphicsDevice.SetRenderTarget(null);
                    var data = new Color[64 * 64];
                    target.GetData(data);
                    // Index 32 * 64 + 32 = 2080 is row 32, column 32, the centre pixel of the
                    // 64x64 target.
                    return data[32 * 64 + 32];
                }
            });
            // Purple here means clearly red, no green, and more blue than red.
            Assert.True(pixel.R > 50 && pixel.G == 0 && pixel.B > pixel.R, pixel.ToString());
        }

        [Fact]
        public void Ship_LivesAtZeroAndIsGoneBelowIt()
        {
            host.Do(g => g.StartGame(JobTests.Options(1)));
            // With one life left, a first hit must leave the ship alive and the game playing; only
            // the second hit removes it.
            host.Do(g => { g.Players[0].LivesRemaining = 1; g.Players[0].Ship.Damage(); });
            host.Frames(2);
            Assert.False(host.Do(g => g.Players[0].Ship.IsDisposed));
            Assert.Equal(State.PLAYING, host.Do(g => g.State));
            host.Do(g => g.Players[0].Ship.Damage());
            host.Frames(2);
            Assert.True(host.Do(g => g.Players[0].Ship.IsDisposed));
            Assert.Equal(State.GAME_OVER, host.Do(g => g.State));

            // Escape from GAME_OVER returns to the menu instead of exiting.
            host.Press("Escape");
            Assert.Equal(State.IN_MENU, host.Do(g => g.State));
            Assert.False(host.Exited);
        }

        [Fact]
        public void GameOver_DeathmatchIgnoresAsteroids_CoopIsWonOnThem_AndNoAsteroidsNeverWin()
        {
            host.Do(g => g.StartGame(JobTests.Options(4, Mode.SPLITSCREEN_DEATHMATH)));
            // In deathmatch, clearing every asteroid must not end the game.
            host.Do(g => g.asteroids.ForEach(a => a.Dispose()));
            host.Frames(2);
            Assert.Equal(State.PLAYING, host.Do(g => g.State));

            host.Do(g => g.StartGame(JobTests.Options(4, Mode.SPLITSCREEN_COOP)));
            // In coop, disposing the first three asteroids is enough to reach GAME_OVER, with each
            // player still on 2 lives.
            host.Do(g => g.asteroids.Take(3).ToList().ForEach(a => a.Dispose()));
            host.Frames(2);
            Assert.Equal(State.GAME_OVER, host.Do(g => g.State));
            Assert.All(host.Do(g => g.Players), p => Assert.Equal(2, p.LivesRemaining));

            host.Do(g => g.StartGame(JobTests.Options(0)));
            // Five frames give the game time to end; the state must stay PLAYING.
            host.Frames(5);
            Assert.Equal(State.PLAYING, host.Do(g => g.State));
        }
    }
}
