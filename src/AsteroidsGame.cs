using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using asteroids.input;
using KeyboardInput = asteroids.input.KeyboardInput;

using asteroids.game;
using BEPUphysics.Entities.Prefabs;

namespace asteroids
{
    /// <summary>
    /// Owns the top-level state machine (menu, playing, game over) and rebuilds the world, players
    /// and asteroids on every StartGame.
    /// </summary>
    public class AsteroidsGame : Game
    {
        GraphicsDeviceManager graphics;
        Skybox skybox;
        Menu menu;
        GameOverScreen gameOver;
        HUD hud { get; set; }

        /// <summary>
        /// Menu edits one instance of this and StartGame keeps the reference, so the defaults here
        /// are what a game gets for rows the player never touches.
        /// </summary>
        public class GameOptions
        {
            public enum GameMode
            {
                SINGLE_PLAYER,
                SINGLE_SHIP_COOP,
                SPLITSCREEN_DEATHMATH,
                SPLITSCREEN_COOP
            }
            public GameMode Mode;
            /// <summary>
            /// Probability in 0..1; the menu sets 0.5, 1 or 0.
            /// </summary>
            public float AsteroidDamagedOnCollisionProb = 0.5f;
            public float UniverseScale = 10;
            public int InitialAsteroidCount = 10;
            public float FOV = 65;
            public string SkyboxName = "stars";
            /// <summary>
            /// Fraction of the initial asteroids that must be disposed to win; 0.75 of 10 asteroids
            /// means 8 destroyed, since 7/10 is below it.
            /// </summary>
            public float AsteroidsDestroyedWinPercentage = .75f;
            public float SpawnPowerupFromAsteroidChance = 0.3f;
        }

        public enum GameState
        {
            IN_MENU,
            PLAYING,
            GAME_OVER
        }
        public GameState State;

        /// <summary>
        /// Current camera
        /// </summary>
        public Camera Camera { get; private set; }
        /// <summary>
        /// Particle manager for splosions
        /// </summary>
        public ParticleManager Particles { get; private set; }
        /// <summary>
        /// Central game physics
        /// </summary>
        public World World { get; private set; }
        /// <summary>
        /// Manages all game entities
        /// </summary>
        public EntityManager Entities { get; private set; }
        /// <summary>
        /// Holds every asteroid spawned at start, disposed ones included, so the destroyed
        /// percentage keeps its denominator.
        /// </summary>
        public List<Asteroid> asteroids;
        /// <summary>
        /// Arena for our spaceships to fly in
        /// </summary>
        public Arena Arena { get; private set; }

        public GameOptions Options { get; private set; }

        public Stopwatch GameTimer = new Stopwatch();

        /// <summary>
        /// Starts empty so CleanUpGame can loop over it before the first game.
        /// </summary>
        public Player[] Players = new Player[0];

        /// <summary>
        /// Entry point to the game
        /// </summary>
        public AsteroidsGame()
        {
            graphics = new GraphicsDeviceManager(this);
            // Expose graphics stuff to all other components
            Services.AddService<GraphicsDeviceManager>(graphics);

            // Set content directory
            Content.RootDirectory = "Content";

            // Init stuff we can init early
            menu = new Menu(this);
            gameOver = new GameOverScreen(this);
            hud = new HUD(this);
            Entities = new EntityManager();
            Particles = new ParticleManager(this);
        }

        /// <summary>
        /// Initializes the game - called once upon game load
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            Particles.Initialize();
            Entities.Initialize();
            ShowMenu();
        }

        /// <summary>
        /// Must run before a new game is built, or the previous game's entities stay in the
        /// EntityManager and keep updating and drawing.
        /// </summary>
        private void CleanUpGame()
        {
            Entities.DisposeAll();
            foreach (var p in Players)
                p.Ship = null;
            Arena = null;
            skybox = null;
            World = null;
            asteroids = null;
        }

        /// <summary>
        /// Show the main menu.
        /// </summary>
        public void ShowMenu()
        {
            State = GameState.IN_MENU;
            menu.ResetCursor();
        }

        /// <summary>
        /// Starts a new game.
        /// </summary>
        public void StartGame(GameOptions options)
        {
            // Cleans up with the old Players array, which is replaced further down.
            CleanUpGame();
            Options = options;

            // Initialize the camera
            Camera = new Camera();
            // The viewport here is still the full back buffer; each player's camera gets its own
            // projection below, and Draw swaps Camera to it.
            Camera.BuildProjectionMatrix(Options.FOV, graphics.GraphicsDevice.Viewport.AspectRatio);
            
            // and the skybox
            skybox = new Skybox(this, Options.SkyboxName);
            // and the physics world
            World = new World(this);

            switch (Options.Mode)
            {
                case GameOptions.GameMode.SINGLE_PLAYER:
                case GameOptions.GameMode.SINGLE_SHIP_COOP:
                    var player = new Player(this);
                    player.Viewport = new Viewport(0, 0,
                        GraphicsDevice.PresentationParameters.BackBufferWidth,
                        GraphicsDevice.PresentationParameters.BackBufferHeight);
                    player.Camera.BuildProjectionMatrix(Options.FOV, player.Viewport.AspectRatio);
                    // Single-ship co-op shares one ship between the hybrid input and the player;
                    // single player uses keyboard only.
                    player.Input = Options.Mode == GameOptions.GameMode.SINGLE_SHIP_COOP ? (InputDevice)new HybridInput(this) : new KeyboardInput(this);
                    player.Ship = new Ship(this, player);
                    // Lives run down past zero before a player counts as dead, so 2 here gives
                    // three lives.
                    player.LivesRemaining = 2;

                    Players = new[] { player };
                    break;
                case GameOptions.GameMode.SPLITSCREEN_DEATHMATH:
                case GameOptions.GameMode.SPLITSCREEN_COOP:
                    // player one on the left
                    var player1 = new Player(this);
                    // Left half of the back buffer; with an odd width the integer halving leaves
                    // the last column uncovered.
                    player1.Viewport = new Viewport(0, 0,
                        GraphicsDevice.PresentationParameters.BackBufferWidth / 2,
                        GraphicsDevice.PresentationParameters.BackBufferHeight);
                    player1.Camera.BuildProjectionMatrix(Options.FOV, player1.Viewport.AspectRatio);
                    player1.Input = new KeyboardInput(this);
                    player1.Ship = new Ship(this, player1);
                    player1.LivesRemaining = 2;

                    var player2 = new Player(this);
                    player2.Viewport = new Viewport(GraphicsDevice.PresentationParameters.BackBufferWidth / 2, 0,
                        GraphicsDevice.PresentationParameters.BackBufferWidth / 2,
                        GraphicsDevice.PresentationParameters.BackBufferHeight);
                    player2.Camera.BuildProjectionMatrix(Options.FOV, player2.Viewport.AspectRatio);
                    // Gamepad one drives the right-hand player, matching the menu hint.
                    player2.Input = new GamePadInput(this, PlayerIndex.One);
                    player2.Ship = new Ship(this, player2);
                    player2.LivesRemaining = 2;

                    Players = new[] { player1, player2 };
                    break;
            }

            // Setup asteroids
            this.asteroids = new List<Asteroid>(options.InitialAsteroidCount);
            Random rand = new Random();

            for (int i = 0; i < options.InitialAsteroidCount; i++)
            {
                // Both angles are drawn over 0..2π, so the points are not spread evenly on the
                // sphere.
                float phi = (float)(rand.NextDouble() * 2 * Math.PI);
                float theta = (float)(rand.NextDouble() * 2 * Math.PI);
                // Radius runs from 60 to 60 + 5 × scale, e.g. 60..110 for the normal scale of 10,
                // keeping asteroids away from the ship's start.
                float dist = 60 + (float)rand.NextDouble() * 5 * Options.UniverseScale;
                Vector3 pos = new Vector3(
                    dist * (float)(Math.Sin(phi) * Math.Cos(theta)),
                    dist * (float)(Math.Sin(phi) * Math.Sin(theta)),
                    dist * (float)Math.Cos(phi));

                // Upper bound is exclusive, so sizes are 2, 3 or 4.
                int size = rand.Next(2, 5);

                this.asteroids.Add(new Asteroid(this, pos, size));
            }

            // Create the arena
            Arena = new Arena(this, Options.UniverseScale);

            // Start timer
            GameTimer.Reset();
            // The timer is reset first so a replay does not add to the previous game's time.
            GameTimer.Start();

            // Set game state
            State = GameState.PLAYING;
        }

        /// <summary>
        /// Runs once per playing frame after entities update; GameOver may be called more than once
        /// in a frame, which only repeats stopping the timer and setting the state.
        /// </summary>
        private void CheckForGameOver()
        {
            switch(Options.Mode)
            {
                case GameOptions.GameMode.SINGLE_PLAYER:
                case GameOptions.GameMode.SINGLE_SHIP_COOP:
                    // Check for player dead
                    foreach (var p in Players)
                        if (p.LivesRemaining < 0)
                        {
                            GameOver();
                        }

                    // Check for game over
                    if (GetAsteroidsDestroyedPercent() >= Options.AsteroidsDestroyedWinPercentage)
                    {
                        GameOver();
                        return;
                    }
                    break;
                // Deathmatch ends when either player drops below zero lives; asteroid progress
                // plays no part.
                case GameOptions.GameMode.SPLITSCREEN_DEATHMATH:
                    // Check for player dead
                    if (Players[0].LivesRemaining < 0 ||
                        Players[1].LivesRemaining < 0)
                    {
                        GameOver();
                        return;
                    }
                    break;
                case GameOptions.GameMode.SPLITSCREEN_COOP:
                    // Check for game over
                    if (GetAsteroidsDestroyedPercent() >= Options.AsteroidsDestroyedWinPercentage)
                        GameOver();
                    // Check for players dead
                    if (Players.Where(pl => pl.LivesRemaining >= 0).Count() == 0)
                        GameOver();
                    break;
            }
        }

        /// <summary>
        /// Returns the percentage of asteroids that have been destroyed.
        /// </summary>
        /// <returns></returns>
        public float GetAsteroidsDestroyedPercent()
        {
            // Divides by the initial count; with zero asteroids this is 0/0, NaN, and NaN never
            // reaches the win threshold.
            return (float)asteroids.FindAll(x => x.IsDisposed).Count / asteroids.Count;
        }

        public void GameOver()
        {
            GameTimer.Stop();
            State = GameState.GAME_OVER;
        }

        /// <summary>
        /// Load game content
        /// </summary>
        protected override void LoadContent()
        {
            menu.LoadContent();
            gameOver.LoadContent();
            hud.LoadContent();
            Entities.LoadContent();
        }

        /// <summary>
        /// Unload game content
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // do nothing if our window is inactive
            if (IsActive == false)
                return;

            // Read every frame, but only acted on while playing; the menu tracks Escape separately
            // by key edges.
            bool goBackToMenu = (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed ||
                Keyboard.GetState().IsKeyDown(Keys.Escape));

            // update all the states
            switch (State)
            {
                case GameState.IN_MENU:
                    menu.Update(gameTime);
                    break;
                case GameState.PLAYING:
                    // show the menu if the user wants it
                    if (goBackToMenu)
                    {
                        ShowMenu();
                        break;
                    }

                    // Input is polled and applied to cameras before physics and entities, so they
                    // see this frame's controls.
                    foreach (var player in Players)
                    {
                        player.Input.Update();
                        player.ApplyInputToCamera();
                    }

                    // update the central particle manager
                    Particles.Update(gameTime);
                    // update the physics
                    World.Update(gameTime);
                    // update all the entities
                    Entities.Update(gameTime);

                    CheckForGameOver();
                    break;
                case GameState.GAME_OVER:
                    gameOver.Update(gameTime);
                    break;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(new Color(33,36,38));
           
            // render whatever we are supposed to render right now
            switch (State)
            {
                case GameState.IN_MENU:
                    menu.Draw(gameTime);
                    break;
                case GameState.PLAYING:
                    /* draw each player the way they want */
                    var originalViewport = GraphicsDevice.Viewport;
                    foreach (var player in Players)
                    {
                        // Entities and particles draw through Game.Camera, so it is swapped per
                        // player before each viewport pass.
                        Camera = player.Camera;
                        GraphicsDevice.Viewport = player.Viewport;
                        // draw the game entities
                        Entities.Draw(gameTime);
                        // draw the particles
                        Particles.Draw(gameTime);
                    }
                    // Restored so the HUD draws across the whole screen instead of the last
                    // player's half.
                    GraphicsDevice.Viewport = originalViewport;
                    /* draw HUD stuff */
                    hud.Draw(gameTime);

                    break;
                case GameState.GAME_OVER:
                    gameOver.Draw(gameTime);
                    break;
            }

            base.Draw(gameTime);
        }
    }
}
