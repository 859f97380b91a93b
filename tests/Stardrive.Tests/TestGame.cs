using System;
using System.Collections.Generic;
using Dynamic2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

// Every game opens its own window and OpenGL context: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Stardrive.Tests
{
    /// <summary>
    /// The real StardriveGame, stepped one frame at a time with a chosen elapsed time and held keys.
    /// Games are kept and never disposed: MonoGame shuts its sound down with the first disposed game
    /// and does not open it again, and a finalized game takes its window from under the next ones.
    /// </summary>
    public class TestGame : StardriveGame
    {
        static List<TestGame> games = new List<TestGame>();
        Keys[] held = new Keys[0];

        public TestGame()
        {
            games.Add(this);
            random = new Random(1);
            // Initialize and LoadContent, then Startup -> Menu.
            RunOneFrame();
        }

        protected override void PreUpdateGame(GameTime gameTime)
        {
            keyboardState = new KeyboardState(held);
            base.PreUpdateGame(gameTime);
        }

        public void Step(float seconds, params Keys[] keys)
        {
            held = keys;
            GameTime gameTime = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
            Update(gameTime);
            Draw(gameTime);
        }

        /// <summary>New Game from the menu, then Escape skips the intro; no enemy spawns.</summary>
        public void StartPlaying()
        {
            Step(0.01f, Keys.Enter);
            Step(0.01f, Keys.Escape);
            EnemySpawnTimer = 1000;
        }

        public Enemy AddEnemy(EnemyBase enemyBase, Vector2 position, float rotation)
        {
            Enemy enemy = enemyBase.ConstructInstance<Enemy>();
            enemy.position = position;
            enemy.rotation = rotation;
            enemy.AddToGame(this, LayerId.World);
            return enemy;
        }

        public LinkedList<GameObject> World { get { return Layers[(int)LayerId.World].GameObjects; } }

        public LinkedList<GameObject> Foreground { get { return Layers[(int)LayerId.Foreground].GameObjects; } }
    }
}
