using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using asteroids;
using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace asteroids.Tests
{
    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameHost>
    {
    }

    /// <summary>
    /// Runs the real game as Program runs it, on its own thread, in a window under Xvfb; MonoGame
    /// makes one graphics device a process, so all tests share this game. Test code runs on the
    /// game thread between frames; keys and the mouse go through xdotool.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        private readonly ConcurrentQueue<Action> work = new ConcurrentQueue<Action>();
        private readonly Thread thread;
        private long frames;
        private Action probe;

        /// <summary>
        /// The game time of the latest frame.
        /// </summary>
        public TimeSpan Time { get; private set; }

        /// <summary>
        /// The game's state in its first frame.
        /// </summary>
        public AsteroidsGame.GameState FirstState { get; private set; }
        public AsteroidsGame Game { get; private set; }

        private class Hook : GameComponent
        {
            private readonly GameHost host;
            public Hook(Game game, GameHost host) : base(game) { this.host = host; }

            public override void Update(GameTime gameTime)
            {
                host.Time = gameTime.TotalGameTime;
                if (host.frames == 0)
                    host.FirstState = host.Game.State;
                host.probe?.Invoke();
                // Only the work queued before this frame: each Do call waits a frame of its own.
                for (int n = host.work.Count; n > 0 && host.work.TryDequeue(out var action); n--)
                    action();
                Interlocked.Increment(ref host.frames);
            }
        }

        public GameHost()
        {
            var ready = new ManualResetEventSlim();
            thread = new Thread(() =>
            {
                using (var game = new AsteroidsGame())
                {
                    Game = game;
                    game.Components.Add(new Hook(game, this));
                    ready.Set();
                    game.Run();
                }
            });
            thread.Start();
            ready.Wait();
            Focus();
        }

        /// <summary>
        /// Gives the game's window the keyboard and puts the pointer in it.
        /// </summary>
        public void Focus()
        {
            Xdo("search", "--sync", "--onlyvisible", "--pid", Environment.ProcessId.ToString(), "--name", "asteroids", "windowfocus", "--sync", "mousemove", "--window", "%1", "200", "200");
            Frames(5);
        }

        public bool Exited => !thread.IsAlive;

        /// <summary>
        /// Runs f on the game thread before the next frame's update and returns its result.
        /// </summary>
        public T Do<T>(Func<AsteroidsGame, T> f)
        {
            T result = default;
            Exception error = null;
            var done = new ManualResetEventSlim();
            work.Enqueue(() =>
            {
                try { result = f(Game); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            if (!done.Wait(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("the game stopped running frames");
            if (error != null)
                throw new Exception("on the game thread", error);
            return result;
        }

        public void Do(Action<AsteroidsGame> f)
        {
            Do(g => { f(g); return 0; });
        }

        public void Frames(int n)
        {
            long target = Interlocked.Read(ref frames) + n;
            var clock = Stopwatch.StartNew();
            while (Interlocked.Read(ref frames) < target)
            {
                if (Exited || clock.Elapsed > TimeSpan.FromSeconds(60))
                    throw new TimeoutException("the game stopped running frames");
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Reads a value on the game thread in each of the next frames, with the frame's game time.
        /// </summary>
        public List<(TimeSpan Time, T Value)> Record<T>(Func<AsteroidsGame, T> read, int frames)
        {
            var samples = new List<(TimeSpan, T)>();
            var done = new ManualResetEventSlim();
            Do(g => probe = () =>
            {
                samples.Add((Time, read(g)));
                if (samples.Count == frames)
                {
                    probe = null;
                    done.Set();
                }
            });
            if (!done.Wait(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("the game stopped running frames");
            return samples;
        }

        /// <summary>
        /// Runs frames until the condition, read on the game thread, holds; false if it never does.
        /// </summary>
        public bool Until(Func<AsteroidsGame, bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (Do(condition))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Holds a key (an xdotool key name) down for the given frames, then lets it go.
        /// </summary>
        public void Press(string key, int frames = 3)
        {
            Xdo("keydown", key);
            Frames(frames);
            Xdo("keyup", key);
            Frames(3);
        }

        /// <summary>
        /// Moves the mouse sideways until the player's camera turns: a move that lands between
        /// the game's read of the mouse and its recentring of it is lost, as it is for a player.
        /// </summary>
        public bool Look(int dx)
        {
            var before = Do(g => g.Players[0].Camera.Rotation);
            for (int i = 0; i < 20; i++)
            {
                Xdo("mousemove_relative", "--", dx.ToString(), "0");
                Frames(3);
                if (Do(g => g.Players[0].Camera.Rotation) != before)
                    return true;
            }
            return false;
        }

        public void HoldMouse(int frames)
        {
            Xdo("mousedown", "1");
            Frames(frames);
            Xdo("mouseup", "1");
            Frames(2);
        }

        public void Xdo(params string[] args)
        {
            var start = new ProcessStartInfo("xdotool") { UseShellExecute = false };
            foreach (var a in args)
                start.ArgumentList.Add(a);
            using (var p = Process.Start(start))
                p.WaitForExit();
        }

        /// <summary>
        /// The live entities of a type, read from the game's EntityManager; on the game thread with
        /// the game at hand, or from the test.
        /// </summary>
        public List<T> EntitiesOf<T>(AsteroidsGame game)
        {
            var field = typeof(asteroids.game.EntityManager).GetField("entities", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((List<asteroids.game.Entity>)field.GetValue(game.Entities)).Where(e => !e.IsDisposed).OfType<T>().ToList();
        }

        public List<T> EntitiesOf<T>()
        {
            return Do(g => EntitiesOf<T>(g));
        }

        public void Dispose()
        {
            if (!Exited)
            {
                work.Enqueue(() => Game.Exit());
                thread.Join(TimeSpan.FromSeconds(30));
            }
        }
    }
}
