using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Linq;
using asteroids.game;
using asteroids.game.powerups;
using asteroids.input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using Mode = asteroids.AsteroidsGame.GameOptions.GameMode;
using State = asteroids.AsteroidsGame.GameState;

namespace asteroids.Tests
{
    /// <summary>
    /// One test a job, each starting the shared game anew.
    /// </summary>
    [Collection("game")]
    public class JobTests
    {
        /// <summary>
        /// One game shared with RuleTests through the "game" collection, so xUnit runs these tests
        /// one at a time.
        /// </summary>
        private readonly GameHost host;

        public JobTests(GameHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Every option not named here keeps its GameOptions default.
        /// </summary>
        internal static AsteroidsGame.GameOptions Options(int asteroids, Mode mode = Mode.SINGLE_PLAYER)
        {
            return new AsteroidsGame.GameOptions { InitialAsteroidCount = asteroids, Mode = mode };
        }

        /// <summary>
        /// Puts an asteroid at rest where it is wanted, moving at the given velocity.
        /// </summary>
        internal static Asteroid Place(Asteroid a, Vector3 position, Vector3 velocity)
        {
            a.Position = position;
            a.LinearVelocity = velocity;
            a.AngularVelocity = Vector3.Zero;
            return a;
        }

        /// <summary>
        /// The player number that the game-over screen names as the deathmatch's winner.
        /// </summary>
        private static int Victor(AsteroidsGame game)
        {
            // Private members are reached by name, so renaming gameOver or GetDMVictor breaks this
            // at run time, not at compile time.
            var screen = typeof(AsteroidsGame).GetField("gameOver", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
            return (int)screen.GetType().GetMethod("GetDMVictor", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, null);
        }

        [Fact]
        public void Start_GameOpensOnTheMenu_AndEscapeThereEndsIt()
        {
            // A second game, started as a player starts it, on a display of its own; of the game's
            // states only the menu ends the game on Escape.
            const string script = "dotnet asteroids.dll & game=$!; for i in $(seq 40); do sleep 1; kill -0 $game || break; "
                + "xdotool mousemove 400 300 keydown Escape sleep 0.3 keyup Escape; done; wait $game";
            // timeout ends the run after 60 seconds and exits non-zero, so a game that never quits
            // fails; wait passes the game's own exit code on.
            var start = new ProcessStartInfo("timeout") { WorkingDirectory = AppContext.BaseDirectory };
            foreach (var arg in new[] { "60", "xvfb-run", "-a", "-s", "-screen 0 1024x768x24", "sh", "-c", script })
                start.ArgumentList.Add(arg);
            using (var run = Process.Start(start))
            {
                run.WaitForExit();
                Assert.Equal(0, run.ExitCode);
            }
            // The in-process game must also have opened on the menu.
            Assert.Equal(State.IN_MENU, host.FirstState);
        }

        [Fact]
        public void Menu_ArrowsChooseWithWrapAround_AndEnterStartsWithTheChoices()
        {
            // From the menu with every row on its first choice, so each arrow below moves from a
            // known place.
            host.Do(g => g.ShowMenu());
            host.Press("Up");     // row 0 wraps to the last row, the game mode
            host.Press("Right");  // single-player -> split-screen co-op
            host.Press("Down");   // the last row wraps to row 0, the arena
            host.Press("Left");   // normal-sized wraps to tiny
            host.Press("Down");
            host.Press("Right");  // sometimes -> always cause damage
            host.Press("Return");

            Assert.Equal(State.PLAYING, host.Do(g => g.State));
            Assert.Equal(Mode.SPLITSCREEN_COOP, host.Do(g => g.Options.Mode));
            // Tiny sets UniverseScale to 5.
            Assert.Equal(5f, host.Do(g => g.Options.UniverseScale));
            Assert.Equal(1f, host.Do(g => g.Options.AsteroidDamagedOnCollisionProb));
            Assert.Equal(2, host.Do(g => g.Players.Length));
        }

        [Fact]
        public void SinglePlayer_KeyboardPlayerWithThreeLives_FliesAndLooks_AndEscapeGoesBack()
        {
            host.Do(g => g.StartGame(new AsteroidsGame.GameOptions()));
            Assert.Single(host.Do(g => g.Players));
            Assert.IsType<KeyboardInput>(host.Do(g => g.Players[0].Input));
            // Two remaining means three lives in all: the ship flies at 2, 1 and 0 and is gone
            // only below zero.
            Assert.Equal(2, host.Do(g => g.Players[0].LivesRemaining));
            Assert.Equal(host.Do(g => g.Options.InitialAsteroidCount), host.Do(g => g.asteroids.Count));
            Assert.NotNull(host.Do(g => g.Arena));
            Assert.Single(host.EntitiesOf<Skybox>());

            // Out of the asteroids' way, then forward with W: the camera looks along +Z.
            host.Do(g => g.asteroids.ForEach(a => Place(a, a.Position * 3, Vector3.Zero)));
            host.Press("w", 20);
            Assert.True(host.Do(g => g.Players[0].Ship.Position.Z) > 1);

            // The mouse turns the camera, and the ship turns after it.
            Assert.True(host.Look(-100));
            host.Frames(40);
            var camera = host.Do(g => g.Players[0].Camera.Rotation);
            // The tolerance is 0.05 radians.
            Assert.True(host.Do(g => Util.angleBetween(g.Players[0].Ship.Rotation, camera)) < 0.05f);
            // The same rotation with every sign flipped: an angle above pi, folded back to the
            // same small one; and a rotation against itself, though rounding takes W past 1.
            Assert.True(host.Do(g => Util.angleBetween(g.Players[0].Ship.Rotation, -camera)) < 0.05f);
            var turned = Quaternion.CreateFromAxisAngle(Vector3.UnitY, 2f);
            Assert.Equal(0f, Util.angleBetween(turned, turned));

            host.Press("Escape");
            Assert.Equal(State.IN_MENU, host.Do(g => g.State));
            // Escape in play leaves for the menu and must not quit.
            Assert.False(host.Exited);
        }

        [Fact]
        public void Shooting_OneMissilePerHalfSecond_HitsLowerHP_AndTheLastHitDestroys()
        {
            host.Do(g => g.StartGame(Options(2)));
            var target = host.Do(g => Place(g.asteroids[0], new Vector3(0, 60, 40), Vector3.Zero));
            host.Do(g => Place(g.asteroids[1], new Vector3(0, 0, -120), Vector3.Zero));

            host.Xdo("mousedown", "1");
            // Each entry is the projectile count in one frame, with its time.
            var counts = host.Record(g => host.EntitiesOf<Projectile>(g).Count, 75);
            host.Xdo("mouseup", "1");
            // A shot is a frame whose count went up over the frame before.
            var shots = Enumerable.Range(1, 74).Where(i => counts[i].Value > counts[i - 1].Value).Select(i => counts[i].Time).ToList();
            Assert.InRange(shots.Count, 2, 3);
            // Zipping the list with itself shifted by one pairs each shot (First) with the one
            // before it (Second).
            Assert.All(shots.Skip(1).Zip(shots), pair => Assert.True(pair.First - pair.Second > TimeSpan.FromSeconds(0.5)));

            // Once those missiles are past, one more at the asteroid, now straight ahead.
            host.Frames(60);
            // Read HP only after the move, so the check below waits for exactly one more hit.
            int hp = host.Do(g => Place(target, new Vector3(0, 0, 40), Vector3.Zero).HP);
            host.HoldMouse(2);
            Assert.True(host.Until(g => target.HP == hp - 1, 120));

            host.Frames(60);
            // One HP left, so the next missile destroys it.
            host.Do(g => { while (target.HP > 1) target.Damage(); });
            Assert.Equal(0f, host.Do(g => g.GetAsteroidsDestroyedPercent()));
            host.HoldMouse(2);
            Assert.True(host.Until(g => target.IsDisposed, 120));
            // One of two asteroids destroyed: 1 / 2 = 0.5.
            Assert.Equal(0.5f, host.Do(g => g.GetAsteroidsDestroyedPercent()));
        }

        [Fact]
        public void Collisions_AsteroidOnShipCostsALife_AndBelowZeroTheShipIsGone()
        {
            host.Do(g => g.StartGame(Options(1)));
            // 30 ahead and closing at 40 per second: contact in under a second.
            var rock = host.Do(g => Place(g.asteroids[0], new Vector3(0, 0, 30), new Vector3(0, 0, -40)));
            // Two remaining drops to one.
            Assert.True(host.Until(g => g.Players[0].LivesRemaining == 1, 120));

            // From zero, one more hit takes the count to -1; the ship is stopped so the falling
            // rock lands on it.
            host.Do(g => { g.Players[0].LivesRemaining = 0; g.Players[0].Ship.LinearVelocity = Vector3.Zero; Place(rock, g.Players[0].Ship.Position + new Vector3(0, 40, 0), new Vector3(0, -40, 0)); });
            Assert.True(host.Until(g => g.Players[0].LivesRemaining == -1, 120));
            Assert.True(host.Do(g => g.Players[0].Ship.IsDisposed));
        }

        [Theory]
        [InlineData(0f)]
        [InlineData(1f)]
        public void Collisions_AsteroidOnAsteroidDamageFollowsTheOption(float probability)
        {
            var options = Options(2);
            options.AsteroidDamagedOnCollisionProb = probability;
            host.Do(g => g.StartGame(options));
            // The two rocks start 60 apart and close at 60 per second, meeting head on after about
            // a second.
            var a = host.Do(g => Place(g.asteroids[0], new Vector3(-30, 0, 80), new Vector3(30, 0, 0)));
            var b = host.Do(g => Place(g.asteroids[1], new Vector3(30, 0, 80), new Vector3(-30, 0, 0)));
            int hpA = host.Do(g => a.HP), hpB = host.Do(g => b.HP);
            // A change of more than 1 in a's X velocity means the collision has happened.
            Assert.True(host.Until(g => Math.Abs(a.LinearVelocity.X - 30) > 1, 120));
            // Two more frames before HP is read, since contact events are raised after the step.
            host.Frames(2);
            // A disposed rock counts as 0 HP. With damage, each rock loses one HP, so lost is 2;
            // without, 0.
            int lost = hpA - host.Do(g => a.IsDisposed ? 0 : a.HP) + hpB - host.Do(g => b.IsDisposed ? 0 : b.HP);
            Assert.Equal(probability == 0 ? 0 : 2, lost);
        }

        [Fact]
        public void PowerUps_DropFromAsteroids_ExtraLifeAddsOne_MachineGunFiresFasterForEightSeconds()
        {
            var options = Options(2);
            // A chance of 1 makes the drop certain.
            options.SpawnPowerupFromAsteroidChance = 1;
            host.Do(g => g.StartGame(options));
            host.Do(g => Place(g.asteroids[1], new Vector3(0, 0, -120), Vector3.Zero));
            host.Do(g => { var a = Place(g.asteroids[0], new Vector3(60, 0, 60), Vector3.Zero); while (!a.IsDisposed) a.Damage(); });
            host.Frames(2);
            // Exactly one powerup, from the one asteroid destroyed.
            Assert.Single(host.EntitiesOf<Powerup>());

            // 12 ahead and closing at 20 per second: reached in about 0.6 s.
            host.Do(g => { var p = new ExtraLifePowerup(g); p.Position = new Vector3(0, 0, 12); p.LinearVelocity = new Vector3(0, 0, -20); });
            Assert.True(host.Until(g => g.Players[0].LivesRemaining == 3, 120));
            host.Frames(90);
            // After 90 more frames still three, so the pickup counted once.
            Assert.Equal(3, host.Do(g => g.Players[0].LivesRemaining));

            host.Do(g => { var ship = g.Players[0].Ship; ship.LinearVelocity = Vector3.Zero; var p = new MachinegunPowerup(g); p.Position = ship.Position + new Vector3(0, 0, 12); p.LinearVelocity = new Vector3(0, 0, -20); });
            // 0.1 s between shots while the powerup lasts.
            Assert.True(host.Until(g => g.Players[0].Ship.MinTimeBetweenShots == TimeSpan.FromSeconds(0.1), 120));
            var taken = host.Time;
            Assert.True(host.Until(g => g.Players[0].Ship.MinTimeBetweenShots == Ship.DEFAULT_FIRE_RATE, 600));
            // Eight seconds, with half a second either way for frame timing.
            Assert.InRange((host.Time - taken).TotalSeconds, 7.5, 8.5);
        }

        [Fact]
        public void Arena_ABodyFlyingOutwardsStaysInside()
        {
            host.Do(g => g.StartGame(Options(1)));
            var rock = host.Do(g => Place(g.asteroids[0], new Vector3(0, 100, 100), new Vector3(0, 40, 40)));
            host.Frames(180);
            // Starting about 141 out and moving outwards at about 57 per second, it must stay
            // within 180.
            Assert.InRange(host.Do(g => rock.Position.Length()), 0, 18 * 10);

            // Draw ignores the model's bones and scales by the arena scale; the hulls bake the
            // bones in and scale by a hundredth of it. Both must show one sphere.
            var (drawn, hulls) = host.Do(g =>
            {
                var mesh = new List<Vector3>();
                foreach (var m in g.Content.Load<Model>("arenas/hollowSphere").Meshes)
                    ModelDataExtractor.AddMesh(m, Matrix.Identity, mesh, new List<int>());
                var field = typeof(Arena).GetField("physicsEntities", BindingFlags.NonPublic | BindingFlags.Instance);
                var entities = (BEPUphysics.Entities.Entity[])field.GetValue(g.Arena);
                return (mesh.Max(v => v.Length()) * g.Options.UniverseScale, entities.Max(e => Util.bepu2xna(e.Position).Length()));
            });
            // The hulls' farthest centre may lie up to 5% inside the drawn radius, never outside
            // it.
            Assert.InRange(hulls / drawn, 0.95f, 1f);
        }

        [Fact]
        public void GameOver_WonAtThreeQuartersDestroyed_EnterGoesBack_AndANewGameStartsClean()
        {
            host.Do(g => g.StartGame(Options(10)));
            // 7 of 10 destroyed is 70%, short of three quarters.
            host.Do(g => g.asteroids.Take(7).ToList().ForEach(a => a.Dispose()));
            host.Frames(2);
            Assert.Equal(State.PLAYING, host.Do(g => g.State));
            // The eighth makes 80%, past three quarters.
            host.Do(g => g.asteroids[7].Dispose());
            host.Frames(2);
            Assert.Equal(State.GAME_OVER, host.Do(g => g.State));

            host.Press("Return");
            Assert.Equal(State.IN_MENU, host.Do(g => g.State));
            host.Press("Return");
            Assert.Equal(State.PLAYING, host.Do(g => g.State));
            Assert.Equal(0f, host.Do(g => g.GetAsteroidsDestroyedPercent()));
            // Lives back at two for every player in the new game.
            Assert.All(host.Do(g => g.Players), p => Assert.Equal(2, p.LivesRemaining));
            // No asteroid or ship may be left over from the last game.
            Assert.Equal(host.Do(g => g.Options.InitialAsteroidCount), host.EntitiesOf<Asteroid>().Count);
            Assert.Equal(host.Do(g => g.Players.Length), host.EntitiesOf<Ship>().Count);
            Assert.Single(host.EntitiesOf<Arena>());
        }

        [Fact]
        public void SplitScreenCoop_TwoHalves_OverOnlyWhenBothAreDead()
        {
            host.Do(g => g.StartGame(Options(10, Mode.SPLITSCREEN_COOP)));
            var players = host.Do(g => g.Players);
            int width = host.Do(g => g.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(2, players.Length);
            // Player one gets the left half of the back buffer, player two the right.
            Assert.Equal(new Rectangle(0, 0, width / 2, players[0].Viewport.Height), players[0].Viewport.Bounds);
            Assert.Equal(width / 2, players[1].Viewport.X);
            Assert.IsType<KeyboardInput>(players[0].Input);
            Assert.IsType<GamePadInput>(players[1].Input);

            // Below zero a player is dead; the other still plays.
            host.Do(g => g.Players[0].LivesRemaining = -1);
            host.Frames(2);
            Assert.Equal(State.PLAYING, host.Do(g => g.State));
            host.Do(g => g.Players[1].LivesRemaining = -1);
            host.Frames(2);
            Assert.Equal(State.GAME_OVER, host.Do(g => g.State));
        }

        [Fact]
        public void SplitScreenDeathmatch_AMissileHurtsTheOtherShip_AndTheOtherWins()
        {
            host.Do(g => g.StartGame(Options(1, Mode.SPLITSCREEN_DEATHMATH)));
            host.Do(g => Place(g.asteroids[0], new Vector3(0, 0, -120), Vector3.Zero));
            // Player two's ship set 30 ahead, in player one's line of fire.
            host.Do(g => g.Players[1].Ship.Position = new Vector3(0, 0, 30));
            host.HoldMouse(2);
            Assert.True(host.Until(g => g.Players[1].LivesRemaining == 1, 120));
            Assert.Equal(State.PLAYING, host.Do(g => g.State));

            host.Do(g => g.Players[0].LivesRemaining = -1);
            host.Frames(2);
            Assert.Equal(State.GAME_OVER, host.Do(g => g.State));
            // GetDMVictor names players from 1, so 2 is the second player.
            Assert.Equal(2, host.Do(g => Victor(g)));
        }

        [Fact]
        public void SingleShipCoop_OnePlayerOnHybridInput_MouseLooksAndFires_KeysDoNotMove()
        {
            host.Do(g => g.StartGame(Options(1, Mode.SINGLE_SHIP_COOP)));
            host.Do(g => Place(g.asteroids[0], new Vector3(0, 0, -120), Vector3.Zero));
            Assert.Single(host.Do(g => g.Players));
            Assert.IsType<HybridInput>(host.Do(g => g.Players[0].Input));

            host.Press("w", 20);
            // W is held for 20 frames, yet the ship must stay within 0.5 of where it was.
            Assert.InRange(host.Do(g => g.Players[0].Ship.Position.Z), -0.5f, 0.5f);
            Assert.True(host.Look(-100));
            host.HoldMouse(2);
            Assert.Single(host.EntitiesOf<Projectile>());
        }
    }
}
