/*
 * Runs a top-down space shooter as a small state machine of startup, menu, intro, play and death,
 * built on the Dynamic2D game loop. LoadContent builds one prototype "base" object for each kind
 * of thing and fills in its sprites, sounds and numbers. Later code makes live objects from those
 * prototypes with ConstructInstance. UpdateGame sends each frame to the handler for the current
 * state. Every state change goes through ChangeState, which resets the game clock, removes the old
 * state's objects, clears the World layer except when entering Death, and then starts the new
 * state. During play, a spawn timer and a wave table decide which enemy prototype appears just
 * outside the view around the camera.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Dynamic2D;

namespace Stardrive
{
    public class StardriveGame : Dynamic2D.Game
    {
        // Constants
        const float IntroLeadOut = 2.0f;
        /// <summary>
        /// Seconds between enemy spawns during play. StartGame and each spawn reload
        /// EnemySpawnTimer from it, so with 2.0 the first enemy appears 2 s after play starts and
        /// one more follows every 2 s.
        /// </summary>
        public float EnemySpawnDelay = 2.0f;

        // Private Variables

        // Game Objects
        public GameState state;

        // Main Menu
        SimpleBackgroundBase BackgroundBase;

        /// <summary>
        /// The base/instance pairs here and below all work the same way: the base holds shared
        /// settings and GameObjectType, and the instance made from it is what gets added to and
        /// removed from layers.
        /// </summary>
        LogoBoxBase StarDriveLogoBase;
        LogoBox StarDriveLogo;

        MenuBase MainMenuBase;
        Menu MainMenu;

        // Intro
        ChatBoxBase IntroChatBoxBase;
        /// <summary>
        /// Used both for the intro dialogue and for the game-over message in StartDeath, so
        /// ChangeState removes it when leaving either Intro or Death.
        /// </summary>
        ChatBox IntroChatBox;
        /// <summary>
        /// Intro script, played in order by UpdateIntro. IntroCursor indexes it, and IntroTimer
        /// counts down either the wait before the current entry appears or the lead-out after its
        /// text finishes.
        /// </summary>
        IntroText[] Intro;
        int IntroCursor;
        float IntroTimer;

        // Uh-oh
        ShipBase IntroShipBase;
        /// <summary>
        /// Scripted intro ship: StartIntro adds it, the camera follows it, and UpdateIntro destroys
        /// it after the last line before play begins.
        /// </summary>
        Ship IntroShip;

        // Wreckage
        public WreckageBase BaseWreckage;

        // Player
        public PlayerShipBase PlayerBase;
        public PlayerShip Player;
        
        // Enemies
        public EnemyBase BeamEnemyBase;
        /// <summary>
        /// Each upgrade is paired with the enemy base declared just before it and is handed to that
        /// base as its drop.
        /// </summary>
        public Upgrade BeamGunUpgrade;

        public EnemyBase StarEnemyBase;
        public Upgrade StarGunUpgrade;

        public EnemyBase WaveEnemyBase;
        public Upgrade WaveGunUpgrade;

        public float EnemySpawnTimer;
        /// <summary>
        /// Enemies and EnemyTimes are parallel arrays indexed by EnemyWave. Once the state clock
        /// has passed EnemyTimes[EnemyWave], the next spawn moves on to the following index.
        /// </summary>
        public EnemyBase[] Enemies;
        public float[] EnemyTimes;
        public int EnemyWave;

        /**
         *  Public Functions
         **/

        public StardriveGame() : base() { }

        /**
         *  Protected Functions
         **/
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Runs before any state handler. Everything those handlers read is set here, including the
        /// prototypes, the intro script and the wave table, so the later code assumes it has
        /// already run.
        /// </summary>
        protected override void LoadContent()
        {
            // Construct Background
            // Load Sprites
            BackgroundBase = new SimpleBackgroundBase();
            // GameObjectType names the class that ConstructInstance creates for this base. Every
            // base below sets it the same way before any instance is made from it.
            BackgroundBase.GameObjectType = typeof(SimpleBackground);
            BackgroundBase.sprite = new Sprite(Content.Load<Texture2D>("Background"), Vector2.Zero);
            // The source rectangle is sized to the viewport, so the background sprite covers a
            // region as large as the screen.
            BackgroundBase.sprite.sourceRect.Width = GraphicsDevice.Viewport.Width;
            BackgroundBase.sprite.sourceRect.Height = GraphicsDevice.Viewport.Height;

            // Added once here. No code in this class removes it, because ChangeState clears only
            // the World layer and named foreground objects.
            SimpleBackground MainMenuBackground = BackgroundBase.ConstructInstance<SimpleBackground>();
            MainMenuBackground.AddToGame(this, LayerId.Background);

            // Construct Main Menu
            StarDriveLogoBase = new LogoBoxBase();
            StarDriveLogoBase.GameObjectType = typeof(LogoBox);
            StarDriveLogoBase.font = Content.Load<SpriteFont>("MenuFont");
            StarDriveLogoBase.border = new Box9(Content.Load<Texture2D>("ChatBox"), 4, 28, 4, 28);

            // The logo is placed at half the viewport width, so its position acts as its
            // horizontal centre. ChangeState lines the menu up against it.
            StarDriveLogo = StarDriveLogoBase.ConstructInstance<LogoBox>();
            StarDriveLogo.position = new Vector2(GraphicsDevice.Viewport.Width / 2, 100);
            StarDriveLogo.text = "StarDrive";

            // Load Sprites
            MainMenuBase = new MenuBase();
            MainMenuBase.GameObjectType = typeof(Menu);
            MainMenuBase.font = Content.Load<SpriteFont>("MenuFont");

            // HandleMenuItem switches on these exact strings, so renaming an item here needs the
            // matching case there too.
            MainMenuBase.menuItems = new string[2];
            MainMenuBase.menuItems[0] = "New Game";
            MainMenuBase.menuItems[1] = "Exit Game";

            MainMenuBase.MenuSelectorString = ">";
            MainMenuBase.MenuSelectorOffset = -30.0f;

            MainMenu = MainMenuBase.ConstructInstance<Menu>();
            // Only the Y of 350 lasts. ChangeState overwrites X every time the menu is shown.
            MainMenu.position = new Vector2((GraphicsDevice.Viewport.Width - 300) / 2, 350);

            // Construct Intro
            IntroChatBoxBase = new ChatBoxBase();
            IntroChatBoxBase.GameObjectType = typeof(ChatBox);
            IntroChatBoxBase.border = new Box9(Content.Load<Texture2D>("ChatBox"), 4, 28, 4, 28);
            IntroChatBoxBase.font = Content.Load<SpriteFont>("ChatFont");
            IntroChatBoxBase.charDelay = 0.07f;

            IntroChatBox = IntroChatBoxBase.ConstructInstance<ChatBox>();
            // Centres the 600-wide box horizontally, 250 above the bottom. On an 800x600 viewport
            // that gives (100, 350), leaving 70 below its 180 height.
            IntroChatBox.position = new Vector2((GraphicsDevice.Viewport.Width - 600) / 2, GraphicsDevice.Viewport.Height - 250);
            IntroChatBox.size = new Vector2(600, 180);

            // IntroText is a struct, so the new array already holds 14 default entries whose
            // fields can be set in place without constructing each one.
            Intro = new IntroText[14];

            // time is the wait in seconds before an entry's box appears, counted from when the
            // previous box is removed. Entry 0's wait starts in StartIntro.
            Intro[0].time = 0.5f;
            Intro[0].speaker = "Mission Control:";
            Intro[0].text = "Testing Testing 1... 2... 3...\nTesting...";
            Intro[1].time = 1.0f;
            Intro[1].speaker = "Mission Control:";
            Intro[1].text = "Jumper 1, come in.";
            Intro[2].time = 0.2f;
            Intro[2].speaker = "Jumper 1:";
            Intro[2].text = "Get on with it control.";
            Intro[3].time = 1.0f;
            Intro[3].speaker = "Mission Control:";
            Intro[3].text = "Right.";
            Intro[4].time = 1.0f;
            Intro[4].speaker = "Mission Control:";
            Intro[4].text = "In 30 seconds, you will make history.\nYou will become the first person to visit\nanother star system.";
            Intro[5].time = 1.0f;
            Intro[5].speaker = "Mission Control:";
            Intro[5].text = "Once the jump drive engages, you will be\nALONE. The communications delay will be\nlonger than your lifetime.";
            Intro[6].time = 1.0f;
            Intro[6].speaker = "Mission Control:";
            Intro[6].text = "There will be no help coming.";
            Intro[7].time = 1.0f;
            Intro[7].speaker = "Mission Control:";
            Intro[7].text = "Try to come back in one piece.\nIf you can bring back anything interesting,\nwe'd appreciate it.";
            Intro[8].time = 1.0f;
            Intro[8].speaker = "Mission Control:";
            Intro[8].text = "Are you ready?";
            Intro[9].time = 1.0f;
            Intro[9].speaker = "Jumper 1:";
            Intro[9].text = "Always am.\nEngaging jump drive in 5 seconds.";
            Intro[10].time = 1.0f;
            Intro[10].speaker = "Jumper 1:";
            Intro[10].text = "4.";
            Intro[11].time = 1.0f;
            Intro[11].speaker = "Jumper 1:";
            Intro[11].text = "3.";
            Intro[12].time = 1.0f;
            Intro[12].speaker = "Jumper 1:";
            Intro[12].text = "2.";
            Intro[13].time = 1.0f;
            Intro[13].speaker = "Jumper 1:";
            Intro[13].text = "1.";

            // Construct Intro PlayerShip
            // Load Sprites
            IntroShipBase = new ShipBase();

            IntroShipBase.GameObjectType = typeof(Ship);

            IntroShipBase.sprite = new Sprite(Content.Load<Texture2D>("PlayerShip"));

            IntroShipBase.collisionRadius = 8.0f;

            IntroShipBase.faction = Faction.Player;
            IntroShipBase.health = 20.0f;

            IntroShipBase.explosion = new Animation(Content.Load<Texture2D>("PlayerExplosion"), 1, 8, 8, false);
            IntroShipBase.explosionSound = Content.Load<SoundEffect>("Explosion");

            IntroShipBase.thrust = new Sprite(Content.Load<Texture2D>("PlayerThrust"), new Vector2(4, 0));

            // Built once here. StartIntro only adds this same instance to the World layer.
            IntroShip = IntroShipBase.ConstructInstance<Ship>();
            IntroShip.position = new Vector2(0, 0);
            // Moves along negative Y at 100 units per second with thrust shown. UpdateIntro keeps
            // the camera on it throughout the intro.
            IntroShip.velocity = new Vector2(0, -100);
            IntroShip.bThrust = true;

            // Construct Wreckage
            BaseWreckage = new WreckageBase();

            BaseWreckage.GameObjectType = typeof(Wreckage);

            BaseWreckage.collisionRadius = 8;

            BaseWreckage.health = 20;

            // Construct Player Ship
            // Load Sprites
            PlayerBase = new PlayerShipBase();

            PlayerBase.GameObjectType = typeof(PlayerShip);

            PlayerBase.sprite = new Sprite(Content.Load<Texture2D>("PlayerShip"));

            PlayerBase.collisionRadius = 8.0f;

            PlayerBase.faction = Faction.Player;
            PlayerBase.health = 20.0f;
            PlayerBase.speed = 300.0f + 20.0f;
            PlayerBase.turnRate = 5.0f;

            PlayerBase.explosion = new Animation(Content.Load<Texture2D>("PlayerExplosion"), 1, 8, 8, false);
            PlayerBase.explosionSound = Content.Load<SoundEffect>("Explosion");

            PlayerBase.thrust = new Sprite(Content.Load<Texture2D>("PlayerThrust"), new Vector2(4, 0));

            // The player and all three enemy bases share this one wreckage base.
            PlayerBase.wreckageBase = BaseWreckage;

            // Each shooter and upgrade gets its own BulletBase, so bullet settings such as sprite,
            // animation and damage stay separate per weapon.
            PlayerBase.shotBase = new BulletBase();

            PlayerBase.shotBase.GameObjectType = typeof(Bullet);

            PlayerBase.shotBase.animation = new Animation(Content.Load<Texture2D>("PlayerStarShot"), 1, 5, 8, true);
            PlayerBase.shotBase.collisionRadius = 6;
            PlayerBase.shotEffect = Content.Load<SoundEffect>("Star_Shoot");
            PlayerBase.shotLocation = new Vector2(0, -7);
            PlayerBase.shotRange = 300.0f;
            PlayerBase.shotSpeed = 300.0f;
            PlayerBase.shotRefireDelay = 0.2f;

            // Construct Beam Gun Upgrade
            BeamGunUpgrade.sprite = new Sprite(Content.Load<Texture2D>("PlayerBeamGun"));

            BeamGunUpgrade.shotBase = new BulletBase();

            BeamGunUpgrade.shotBase.GameObjectType = typeof(Bullet);

            BeamGunUpgrade.shotBase.sprite = new Sprite(Content.Load<Texture2D>("PlayerBeamShot"));
            BeamGunUpgrade.shotBase.collisionRadius = 6;
            BeamGunUpgrade.shotBase.damage = 2;
            BeamGunUpgrade.shotEffect = Content.Load<SoundEffect>("Beam_Shoot");
            BeamGunUpgrade.shotRange = 300.0f;
            BeamGunUpgrade.shotSpeed = 300.0f;
            BeamGunUpgrade.shotRefireDelay = 0.2f;

            BeamGunUpgrade.thrust = new Sprite(Content.Load<Texture2D>("PlayerGunThrust"), new Vector2(4, 0));
            BeamGunUpgrade.thrustPosition = new Vector2(0, 7);

            // Construct Star Gun Upgrade
            StarGunUpgrade.sprite = new Sprite(Content.Load<Texture2D>("PlayerStarGun"));

            StarGunUpgrade.shotBase = new BulletBase();

            StarGunUpgrade.shotBase.GameObjectType = typeof(Bullet);

            StarGunUpgrade.shotBase.animation = new Animation(Content.Load<Texture2D>("PlayerStarShot"), 1, 5, 8, true);
            StarGunUpgrade.shotBase.collisionRadius = 6;
            StarGunUpgrade.shotBase.damage = 4;
            StarGunUpgrade.shotEffect = Content.Load<SoundEffect>("Star_Shoot");
            StarGunUpgrade.shotRange = 400.0f;
            StarGunUpgrade.shotSpeed = 100.0f;
            StarGunUpgrade.shotRefireDelay = 0.3f;

            StarGunUpgrade.thrust = new Sprite(Content.Load<Texture2D>("PlayerGunThrust"), new Vector2(4, 0));
            StarGunUpgrade.thrustPosition = new Vector2(0, 7);

            // Construct Wave Gun Upgrade
            WaveGunUpgrade.sprite = new Sprite(Content.Load<Texture2D>("PlayerWaveGun"));

            WaveGunUpgrade.shotBase = new BulletBase();

            WaveGunUpgrade.shotBase.GameObjectType = typeof(Bullet);

            WaveGunUpgrade.shotBase.sprite = new Sprite(Content.Load<Texture2D>("PlayerWaveShot"));
            WaveGunUpgrade.shotBase.collisionRadius = 6;
            WaveGunUpgrade.shotBase.damage = 3;
            WaveGunUpgrade.shotEffect = Content.Load<SoundEffect>("Wave_Shoot");
            WaveGunUpgrade.shotRange = 600.0f;
            WaveGunUpgrade.shotSpeed = 200.0f;
            WaveGunUpgrade.shotRefireDelay = 0.1f;

            WaveGunUpgrade.thrust = new Sprite(Content.Load<Texture2D>("PlayerGunThrust"), new Vector2(4, 0));
            WaveGunUpgrade.thrustPosition = new Vector2(0, 7);


            // Construct Beam Enemy
            // Construct Enemy Ships
            // Load Sprites
            BeamEnemyBase = new EnemyBase();

            BeamEnemyBase.GameObjectType = typeof(Enemy);

            BeamEnemyBase.sprite = new Sprite(Content.Load<Texture2D>("EnemyBeamGun"));

            BeamEnemyBase.collisionRadius = 16.0f;

            BeamEnemyBase.faction = Faction.Enemy;
            BeamEnemyBase.health = 1.0f;
            BeamEnemyBase.speed = 300.0f;
            BeamEnemyBase.turnRate = 4.0f;

            BeamEnemyBase.explosion = new Animation(Content.Load<Texture2D>("EnemyExplosion"), 1, 8, 8, false);
            BeamEnemyBase.explosionSound = Content.Load<SoundEffect>("Explosion_short");

            BeamEnemyBase.shotBase = new BulletBase();

            BeamEnemyBase.shotBase.GameObjectType = typeof(Bullet);

            BeamEnemyBase.shotBase.sprite = new Sprite(Content.Load<Texture2D>("EnemyBeamShot"));
            BeamEnemyBase.shotBase.collisionRadius = 6;
            BeamEnemyBase.shotEffect = Content.Load<SoundEffect>("Beam_Shoot");
            // Two muzzle offsets mirrored across the ship's centre line, where the player has a
            // single shotLocation.
            BeamEnemyBase.shotLocations = new Vector2[2];
            BeamEnemyBase.shotLocations[0] = new Vector2(-10, -7);
            BeamEnemyBase.shotLocations[1] = new Vector2(10, -7);
            BeamEnemyBase.shotRange = 300.0f;
            BeamEnemyBase.shotSpeed = 300.0f;
            BeamEnemyBase.shotRefireDelay = 0.4f;

            BeamEnemyBase.thrust = new Sprite(Content.Load<Texture2D>("EnemyThrust"), new Vector2(16, 0));
            BeamEnemyBase.thrustPosition = new Vector2(0, 4);

            // Drop chances across the three enemy types are 0.12, 0.1 and 0.05, so the lowest
            // values go to the types with more health.
            BeamEnemyBase.upgrade = BeamGunUpgrade;
            BeamEnemyBase.upgradeDropChance = 0.12f;
            BeamEnemyBase.wreckageBase = BaseWreckage;

            // Construct Star Enemy
            // Load Sprites
            StarEnemyBase = new EnemyBase();

            StarEnemyBase.GameObjectType = typeof(Enemy);

            StarEnemyBase.sprite = new Sprite(Content.Load<Texture2D>("EnemyStarGun"));

            StarEnemyBase.collisionRadius = 16.0f;

            StarEnemyBase.faction = Faction.Enemy;
            StarEnemyBase.health = 4.0f;
            StarEnemyBase.speed = 300.0f + 20.0f;
            StarEnemyBase.turnRate = 5.0f;

            StarEnemyBase.explosion = new Animation(Content.Load<Texture2D>("EnemyExplosion"), 1, 8, 8, false);
            StarEnemyBase.explosionSound = Content.Load<SoundEffect>("Explosion_short");

            StarEnemyBase.shotBase = new BulletBase();

            StarEnemyBase.shotBase.GameObjectType = typeof(Bullet);

            StarEnemyBase.shotBase.animation = new Animation(Content.Load<Texture2D>("EnemyStarShot"), 1, 5, 8, true);
            StarEnemyBase.shotBase.collisionRadius = 6;
            StarEnemyBase.shotBase.damage = 2;
            StarEnemyBase.shotEffect = Content.Load<SoundEffect>("Star_Shoot");
            StarEnemyBase.shotLocations = new Vector2[2];
            StarEnemyBase.shotLocations[0] = new Vector2(-10, -7);
            StarEnemyBase.shotLocations[1] = new Vector2(10, -7);
            StarEnemyBase.shotRange = 400.0f;
            StarEnemyBase.shotSpeed = 100.0f;
            StarEnemyBase.shotRefireDelay = 0.3f;

            StarEnemyBase.thrust = new Sprite(Content.Load<Texture2D>("EnemyThrust"), new Vector2(16, 0));
            StarEnemyBase.thrustPosition = new Vector2(0, 4);

            StarEnemyBase.upgrade = StarGunUpgrade;
            StarEnemyBase.upgradeDropChance = 0.1f;
            StarEnemyBase.wreckageBase = BaseWreckage;

            // Construct Wave Enemy
            // Load Sprites
            WaveEnemyBase = new EnemyBase();

            WaveEnemyBase.GameObjectType = typeof(Enemy);

            WaveEnemyBase.sprite = new Sprite(Content.Load<Texture2D>("EnemyWaveGun"));

            WaveEnemyBase.collisionRadius = 16.0f;

            WaveEnemyBase.faction = Faction.Enemy;
            // Health rises across the three types (1, 4, 20) in the same order they take in the
            // wave table.
            WaveEnemyBase.health = 20.0f;
            WaveEnemyBase.speed = 330.0f + 20.0f;
            WaveEnemyBase.turnRate = 6.0f;

            WaveEnemyBase.explosion = new Animation(Content.Load<Texture2D>("EnemyExplosion"), 1, 8, 8, false);
            WaveEnemyBase.explosionSound = Content.Load<SoundEffect>("Explosion_short");

            WaveEnemyBase.shotBase = new BulletBase();

            WaveEnemyBase.shotBase.GameObjectType = typeof(Bullet);

            WaveEnemyBase.shotBase.sprite = new Sprite(Content.Load<Texture2D>("EnemyWaveShot"));
            WaveEnemyBase.shotBase.collisionRadius = 6;
            WaveEnemyBase.shotBase.damage = 4;
            WaveEnemyBase.shotEffect = Content.Load<SoundEffect>("Wave_Shoot");
            WaveEnemyBase.shotLocations = new Vector2[2];
            WaveEnemyBase.shotLocations[0] = new Vector2(-10, -7);
            WaveEnemyBase.shotLocations[1] = new Vector2(10, -7);
            WaveEnemyBase.shotRange = 300.0f;
            WaveEnemyBase.shotSpeed = 200.0f;
            WaveEnemyBase.shotRefireDelay = 0.1f;

            WaveEnemyBase.thrust = new Sprite(Content.Load<Texture2D>("EnemyThrust"), new Vector2(16, 0));
            WaveEnemyBase.thrustPosition = new Vector2(0, 4);

            WaveEnemyBase.upgrade = WaveGunUpgrade;
            WaveEnemyBase.upgradeDropChance = 0.05f;
            WaveEnemyBase.wreckageBase = BaseWreckage;

            // Construct List Enemies
            Enemies = new EnemyBase[3];
            // Index equals wave number, so Beam enemies come first, then Star, then Wave.
            Enemies[0] = BeamEnemyBase;
            Enemies[1] = StarEnemyBase;
            Enemies[2] = WaveEnemyBase;
            // Thresholds in seconds of the state clock, which ChangeState resets to zero when play
            // starts. The last entry, float.MaxValue, can never be exceeded, so EnemyWave stops at
            // 2 and Enemies[EnemyWave] stays in range. Adding an enemy type means growing both
            // arrays and keeping MaxValue last.
            EnemyTimes = new float[3];
            EnemyTimes[0] = 30.0f;
            EnemyTimes[1] = 60.0f;
            EnemyTimes[2] = float.MaxValue;
        }

        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Pause toggles only in the Game state, and only on the frame where Start, Pause or P goes
        /// from up to down, so holding the key flips it just once.
        /// </summary>
        protected override void PreUpdateGame(GameTime gameTime)
        {
            // Pause Key
            if (state == GameState.Game)
            {
                if ((gamePadState.Buttons.Start == ButtonState.Pressed && prevGamePadState.Buttons.Start != ButtonState.Pressed)
                || (keyboardState.IsKeyDown(Keys.Pause) && !prevKeyboardState.IsKeyDown(Keys.Pause))
                || (keyboardState.IsKeyDown(Keys.P) && !prevKeyboardState.IsKeyDown(Keys.P)))
                {
                    bPause = !bPause;
                }
            }
        }

        /// <summary>
        /// Startup only moves on to Menu. The Menu state has no per-frame handler here, so the menu
        /// reacts only through HandleMenuItem.
        /// </summary>
        protected override void UpdateGame(GameTime gameTime) // Equivalent of Main
        {
            // Exit to Game State
            if (state == GameState.Startup) ChangeState(GameState.Menu);

            // Update based on State
            if (state == GameState.Intro) UpdateIntro(gameTime);
            else if (state == GameState.Game) UpdateGameState(gameTime);
            else if (state == GameState.Death) UpdateDeath(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        /**
         * Public Functions
         **/
        public void ChangeState(GameState newState)
        {
            // Startup -> Menu
            
            // Menu -> Intro
            // Menu -> Game
            
            // Intro -> Game
            
            // Game -> Death

            // Death -> Menu

            GameState lastState = state;
            // lastState is captured before overwriting, because the cleanup below depends on the
            // state being left while the start calls depend on the new one.
            state = newState;
            // Resets the clock that SpawnEnemy compares against EnemyTimes, so wave timing counts
            // from the moment play starts.
            GameTime = new TimeSpan();

            // Cleanup old state
            if (lastState == GameState.Menu)
            {
                StarDriveLogo.RemoveFromGame();
                MainMenu.RemoveFromGame();
            }
            else if (lastState == GameState.Intro)
            {
                IntroChatBox.RemoveFromGame();
                IntroShip.RemoveFromGame();
            }
            else if (lastState == GameState.Game)
            {
            }
            else if (lastState == GameState.Death)
            {
                // Death showed its game-over text in the intro chat box, so leaving Death removes
                // it.
                IntroChatBox.RemoveFromGame();
            }

            // Remove All Objects from the Game
            if (newState != GameState.Death)
            {
                // Everything in the World layer is removed, which covers enemies, shots, wreckage
                // and the player.
                foreach (GameObject gameObject in Layers[(int)LayerId.World].GameObjects)
                {
                    // This is skipped when entering Death. Enemies, shots and wreckage from the
                    // lost game therefore stay behind the game-over text until the move from Death
                    // to Menu clears them.
                    gameObject.RemoveFromGame();
                }
            }

            // Activate new State
            if (newState == GameState.Menu)
            {
                StarDriveLogo.AddToGame(this, LayerId.Foreground);

                // Places the menu 16 to the right of the logo's left edge, treating the logo
                // position as its centre. The logo's size is read after it has been added.
                MainMenu.position.X = StarDriveLogo.position.X - StarDriveLogo.size.X / 2 + 16;
                MainMenu.AddToGame(this, LayerId.Foreground);
            }
            else if (newState == GameState.Intro) StartIntro();
            else if (newState == GameState.Game) StartGame();
            else if (newState == GameState.Death) StartDeath();
        }

        /**
         *  Intro State
         **/
        public void StartIntro()
        {
            // Restarts the script at entry 0 and sets its initial wait, 0.5 s for the first line.
            IntroCursor = 0;
            IntroTimer = Intro[0].time;
            IntroShip.AddToGame(this, LayerId.World);
        }

        // Most fun state - because the Intro cheats!
        public void UpdateIntro(GameTime gameTime)
        {
            // The camera follows the scripted ship every intro frame, including while it explodes.
            cameraPosition = IntroShip.position;

            // If cancel key is pressed - Skip to game
            if (keyboardState.IsKeyDown(Keys.Escape) || gamePadState.IsButtonDown(Buttons.Back))
            {
                // The skip goes through ChangeState, which removes the chat box and intro ship and
                // clears the World layer before the game starts.
                ChangeState(GameState.Game);
                // Returning stops the rest of this frame's script from running after play has
                // begun. Without it, the script could re-add the chat box during play.
                return;
            }

            // The intro has two phases. While entries remain, each one cycles through wait, show
            // and type, lead-out and removal. After the last entry, the ship is destroyed and play
            // starts once its explosion ends.
            if (IntroCursor < Intro.Length)
            {
                // Show Text if we aren't already showing it
                if (!IntroChatBox.IsActive())
                {
                    // The box is hidden here, so this counts down the entry's wait. At zero the
                    // box appears and the same timer is reused for the 2 s lead-out.
                    IntroTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                    // start marks where the body begins after the speaker line. For "Jumper 1:"
                    // that is 9 characters plus the newline, so 10.
                    if (IntroTimer <= 0)
                    {
                        // Add Text
                        IntroChatBox.text = Intro[IntroCursor].speaker + "\n" + Intro[IntroCursor].text;

                        // Highlight Speaker
                        IntroChatBox.start = (Intro[IntroCursor].speaker + "\n").Length;

                        // Show Box
                        IntroChatBox.AddToGame(this, LayerId.Foreground);

                        // Reset Timer to Lead-Out
                        IntroTimer = IntroLeadOut;
                    }
                }

                // or count down for currently showing text
                else
                {
                    // The lead-out only counts down once HasFinished is true, so longer lines stay
                    // up longer and every line still gets the full IntroLeadOut afterwards.
                    if (IntroChatBox.HasFinished())
                    {
                        IntroTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                        // When the lead-out ends, the box is removed and the cursor advances. Past
                        // the last entry the timer is set to 1.0 s, which the second phase uses as
                        // the delay before the ship is destroyed.
                        if (IntroTimer <= 0)
                        {
                            // Cleanup Chat Box
                            IntroChatBox.RemoveFromGame();

                            // Increment cursor
                            ++IntroCursor;

                            // Countdown all the way down to Zero!
                            if (IntroCursor < Intro.Length)
                                IntroTimer = Intro[IntroCursor].time;
                            else
                                IntroTimer = 1.0f;
                        }
                    }
                }
            }

            // We have reached the cheating part where we destroy the player ship :D
            else
            {
                // If alive, countdown until it's time for cheating
                if (IntroShip.health > 0)
                {
                    // Health above zero marks the countdown phase. Setting it to 0 below moves
                    // later frames into the explosion-wait branch.
                    IntroTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                    if (IntroTimer <= 0)
                    {
                        IntroShip.health = 0;
                        IntroShip.Destroy();
                        IntroTimer = 3.0f;
                    }
                }

                // Explosion finished playing!
                else
                {
                    // Play starts only after the explosion animation reports it has ended, so the
                    // explosion is shown before the switch.
                    if (IntroShip.explosion.HasEnded())
                    {
                        // Leaving Intro through ChangeState removes the chat box and ship and
                        // clears the World layer before StartGame adds the player.
                        ChangeState(GameState.Game);
                    }
                }
            }
        }

        /**
         *  Game State
         **/
        public void StartGame()
        {
            // Create PlayerShip
            if (Player == null) Player = PlayerBase.ConstructInstance<PlayerShip>();

            // Init PlayerShip
            Player.position = new Vector2(0, 0);
            // The player ship is made once and reused for later games. Only position, rotation and
            // both velocities are reset here before it is added again.
            Player.rotation = 0;
            Player.velocity = Vector2.Zero;
            Player.rotVelocity = 0;

            // Add to Game
            Player.AddToGame(this, LayerId.World);

            // Sets the first spawn one full delay after play starts and restarts the wave table at
            // Beam enemies.
            EnemySpawnTimer = this.EnemySpawnDelay;
            EnemyWave = 0;
        }

        /// <summary>
        /// Each frame, the camera follows a live player ship. An inactive player ship ends the game
        /// through ChangeState, after which UpdateGame no longer calls this method.
        /// </summary>
        public void UpdateGameState(GameTime gameTime)
        {
            // Use PlayerShip Position as the Camera Position
            if (Player != null && Player.IsActive()) cameraPosition = Player.position;

            // Is the PlayerShip Still Alive?
            if (Player != null && !Player.IsActive()) ChangeState(GameState.Death);

            // Update Enemy Spawn Timer
            EnemySpawnTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Reloading the full delay rather than adding it means at most one enemy spawns per
            // frame, and any overshoot below zero is dropped.
            if (EnemySpawnTimer <= 0)
            {
                // Reset Timer
                EnemySpawnTimer = this.EnemySpawnDelay;

                // Spawn Enemy Ship
                SpawnEnemy();
            }
        }

        /// <summary>
        /// Picks the enemy type from the current wave, then places it just outside one randomly
        /// chosen edge of the view around the camera.
        /// </summary>
        void SpawnEnemy()
        {
            // Handle Wave Upgrade
            if ((float)GameTime.TotalSeconds > EnemyTimes[EnemyWave])
            {
                // EnemyWave advances by at most one per spawn. With the default 2 s delay, the
                // first spawn later than 30 s moves to Star enemies, and the first later than 60 s
                // moves to Wave enemies.
                ++EnemyWave;
            }

            // Construct a random Enemy Ship
            Enemy Enemy = Enemies[EnemyWave].ConstructInstance<Enemy>();

            // Initialize EnemyShip at a random location
            switch (random.Next(4))
            {
                // Each case puts the enemy 16 past one edge of a view-sized rectangle centred on
                // the camera, at a random point along that edge: 0 the -Y edge, 1 the +Y edge, 2
                // the -X edge, 3 the +X edge. Each edge has its own rotation.
                case 0:
                    // Width / 2 is integer division done before the float maths. On an 800x600
                    // viewport, X falls in [-416, 416) from the camera and Y sits at -316.
                    Enemy.position = cameraPosition + new Vector2(MathHelper.Lerp(-(GraphicsDevice.Viewport.Width / 2 + 16), GraphicsDevice.Viewport.Width / 2 + 16, (float)random.NextDouble()), -GraphicsDevice.Viewport.Height / 2 - 16);
                    Enemy.rotation = (float)Math.PI;
                    break;
                case 1:
                    Enemy.position = cameraPosition + new Vector2(MathHelper.Lerp(-(GraphicsDevice.Viewport.Width / 2 + 16), GraphicsDevice.Viewport.Width / 2 + 16, (float)random.NextDouble()), GraphicsDevice.Viewport.Height / 2 + 16);
                    Enemy.rotation = 0;
                    break;
                case 2:
                    // Mirrors case 3: X is fixed 16 past the edge, and Y is random across the view
                    // height plus 16 on each side.
                    Enemy.position = cameraPosition + new Vector2(-GraphicsDevice.Viewport.Width / 2 - 16, MathHelper.Lerp(-(GraphicsDevice.Viewport.Height / 2 + 16), GraphicsDevice.Viewport.Height / 2 + 16, (float)random.NextDouble()));
                    Enemy.rotation = (float)Math.PI / 2;
                    break;
                case 3:
                    Enemy.position = cameraPosition + new Vector2(GraphicsDevice.Viewport.Width / 2 + 16, MathHelper.Lerp(-(GraphicsDevice.Viewport.Height / 2 + 16), GraphicsDevice.Viewport.Height / 2 + 16, (float)random.NextDouble()));
                    Enemy.rotation = -(float)Math.PI / 2;
                    break;
            }

            // Add to Game
            Enemy.AddToGame(this, LayerId.World);
        }

        /**
         *  Death State
         **/
        public void StartDeath()
        {
            // Show PlayerShip Destroyed text!
            IntroChatBox.text = "GAME OVER.\n...\n...\nYou never did find your way home...";
            // With start at 0, no leading speaker part is set apart, unlike the intro lines.
            IntroChatBox.start = 0;
            IntroChatBox.AddToGame(this, LayerId.Foreground);
        }

        /// <summary>
        /// Waits for the game-over text to finish, then returns to the menu on a confirm or back
        /// input.
        /// </summary>
        public void UpdateDeath(GameTime gameTime)
        {
            // Wait until text has finished then have the player press Start to continue...
            if (IntroChatBox.HasFinished())
            {
                // Each test needs the input down now and up last frame, so a key already held when
                // the text finishes does not leave the screen at once.
                if ((keyboardState.IsKeyDown(Keys.Enter) && !prevKeyboardState.IsKeyDown(Keys.Enter))
                || (keyboardState.IsKeyDown(Keys.Space) && !prevKeyboardState.IsKeyDown(Keys.Space))
                || (keyboardState.IsKeyDown(Keys.Escape) && !prevKeyboardState.IsKeyDown(Keys.Escape))
                || (gamePadState.IsButtonDown(Buttons.Start) && !prevGamePadState.IsButtonDown(Buttons.Start))
                || (gamePadState.IsButtonDown(Buttons.Back) && !prevGamePadState.IsButtonDown(Buttons.Back)))
                {
                    // Going to Menu clears the World layer that was kept on entering Death, and
                    // removes the chat box.
                    ChangeState(GameState.Menu);
                }
            }
        }

        /// <summary>
        /// Item strings with no matching case fall through the switch and are ignored. "New Game"
        /// always goes through the intro, which Escape or Back can skip.
        /// </summary>
        public void HandleMenuItem(string menuItem)
        {
            switch (menuItem)
            {
                case "New Game":
                    ChangeState(GameState.Intro);
                    break;
                case "Exit Game":
                    this.Exit();
                    break;
            }
        }

        /**
         *  Structs
         **/
        public enum Faction
        {
            Player,
            Enemy
        }

        /// <summary>
        /// Startup is the first member and so the zero value, which makes it the starting value of
        /// the state field until UpdateGame moves to Menu.
        /// </summary>
        public enum GameState
        {
            Startup,
            Menu,
            Intro,
            Game,
            Death
        }

        /// <summary>
        /// One intro line: the wait before it is shown, the speaker and the body, which UpdateIntro
        /// joins with a newline.
        /// </summary>
        private struct IntroText
        {
            public float time;
            public string speaker;
            public string text;
        }
    }
}
