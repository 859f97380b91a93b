/*
 * Drives the real game one frame at a time through TestGame and checks whole features: the menu,
 * the scripted intro, player controls, enemy waves, shots and wrecks, game over, and the engine's
 * collision and removal rules. Each test builds its own TestGame, which is already at the menu
 * when its constructor returns. Most tests reach play through StartPlaying, which sets
 * EnemySpawnTimer to 1000 so that no enemy spawns unless the test changes it. Keys passed to a
 * Step are held for that frame only.
 */
using System;
using System.Linq;
using Dynamic2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Game = Dynamic2D.Game;
using State = Stardrive.StardriveGame.GameState;

namespace Stardrive.Tests
{
    public class JobTests
    {
        [Fact]
        public void StartShowsTheMainMenu()
        {
            TestGame g = new TestGame();

            // The 1280 by 720 view size also fixes where enemies spawn in
            // EnemiesSpawnOutsideTheViewByWave.
            Assert.Equal(new Point(1280, 720), new Point(g.GraphicsDevice.Viewport.Width, g.GraphicsDevice.Viewport.Height));
            Assert.Equal(State.Menu, g.state);
            // Single throws if the background layer holds no object or more than one, so exactly
            // one SimpleBackground is required.
            Assert.IsType<SimpleBackground>(g.Layers[(int)Game.LayerId.Background].GameObjects.Single());
            Assert.Single(g.Foreground.OfType<Menu>());

            // The logo box is its text plus the border's outer margins (4 + 4 on each axis).
            LogoBox logo = g.Foreground.OfType<LogoBox>().Single();
            Assert.Equal(g.Content.Load<SpriteFont>("MenuFont").MeasureString("StarDrive") + new Vector2(8, 8), logo.size);
        }

        [Fact]
        public void MenuMovesWithinItemsAndPicks()
        {
            TestGame g = new TestGame();
            bool exited = false;
            // The flag shows whether Run ended because the menu asked the game to exit.
            g.Exiting += (sender, args) => exited = true;

            // Down stops at "Exit Game", so one Up returns to "New Game".
            g.Step(0.01f, Keys.Down);
            g.Step(0.01f);
            g.Step(0.01f, Keys.Down);
            g.Step(0.01f, Keys.Up);
            // Two Downs and an Up leave the cursor on "New Game", and picking it starts the intro.
            g.Step(0.01f, Keys.Enter);
            Assert.Equal(State.Intro, g.state);

            // Up stops at "New Game", so one Down reaches "Exit Game", which ends the program's loop.
            g.ChangeState(State.Menu);
            g.Step(0.01f);
            g.Step(0.01f, Keys.Up);
            g.Step(0.01f, Keys.Down);
            g.Step(0.01f, Keys.Enter);
            // Picking "Exit Game" does not change the state; the exit only shows once Run is
            // called.
            Assert.Equal(State.Menu, g.state);
            g.Run();
            Assert.True(exited);
        }

        [Fact]
        public void IntroTypesItsLinesThenTheShipExplodes()
        {
            TestGame g = new TestGame();
            // On a fresh menu the cursor is on "New Game", so Enter alone starts the intro.
            g.Step(0.01f, Keys.Enter);
            Ship ship = g.World.OfType<Ship>().Single();
            ChatBox box = null;
            int lines = 0;

            // 3000 steps of 0.05 s cap the intro at 150 s, so a stuck intro fails the asserts
            // below instead of hanging.
            for (int i = 0; i < 3000 && g.state == State.Intro; i++)
            {
                // This is taken before the step, so a box counts as a new line only on the frame
                // it turns active, and not again while it stays shown.
                bool wasShown = box != null && box.IsActive();
                g.Step(0.05f);
                if (g.state != State.Intro) break;

                // The camera follows the ship on every intro frame.
                Assert.Equal(ship.position, g.cameraPosition);
                box = g.Foreground.OfType<ChatBox>().SingleOrDefault();
                if (box != null && box.IsActive() && !wasShown)
                {
                    // Each line starts typing after its speaker, and the ship lives until all are shown.
                    lines++;
                    Assert.False(box.HasFinished());
                    Assert.StartsWith(box.text.Substring(0, box.start), box.text);
                    Assert.True(ship.health > 0);
                }
            }

            Assert.Equal(14, lines);
            Assert.Equal(State.Game, g.state);
            Assert.True(ship.health <= 0);
            Assert.True(ship.explosion.HasEnded());
            // Negative Y is up on screen, so after the explosion the ship has been moved far off
            // the top.
            Assert.True(ship.position.Y < -5000);

            // Escape skips at once, even on the frame the first line is due.
            g.ChangeState(State.Menu);
            g.Step(0.01f);
            g.Step(0.01f, Keys.Enter);
            // A single 0.5 s step with Escape both reaches the time of the first line and skips
            // the intro.
            g.Step(0.5f, Keys.Escape);
            Assert.Equal(State.Game, g.state);
            g.Step(0.01f);
            // One more frame after the skip leaves no chat box or menu active in the foreground.
            Assert.DoesNotContain(g.Foreground, o => o.IsActive());
        }

        [Fact]
        public void PlayerTurnsThrustsFiresAndPauses()
        {
            TestGame g = new TestGame();
            g.StartPlaying();
            PlayerShip player = g.Player;

            g.Step(0.1f, Keys.Right);
            // 0.5 rad in 0.1 s is a turn rate of 5 rad/s; Left for the same time turns it back to
            // 0.
            Assert.Equal(0.5f, player.rotation, 4);
            g.Step(0.1f, Keys.Left);
            Assert.Equal(0f, player.rotation, 4);

            g.Step(0.1f, Keys.Up);
            Assert.True(player.bThrust);
            Assert.Equal(0f, player.position.X, 3);
            // Heading 0 points up, so 0.1 s of thrust from rest moves the ship 32 units up and not
            // sideways.
            Assert.Equal(-32f, player.position.Y, 3);
            Assert.Equal(player.position, g.cameraPosition);

            // One shot, then none until the refire delay (0.2 s) has passed.
            g.Step(0.05f, Keys.Space);
            Bullet shot = g.World.OfType<Bullet>().Single();
            Assert.Same(player, shot.owner);
            g.Step(0.05f, Keys.Space);
            Assert.Single(g.World.OfType<Bullet>());
            // 0.25 s have now passed since the first shot, past the 0.2 s delay, so a second
            // bullet appears.
            g.Step(0.2f, Keys.Space);
            Assert.Equal(2, g.World.OfType<Bullet>().Count());

            // The first shot has flown 90 of its 300 range.
            g.Step(0.6f);
            // 90 units in 0.3 s is 300 units/s, so after 0.6 s more it has flown 270, still inside
            // its range.
            Assert.Contains(shot, g.World);
            g.Step(0.2f);
            // After 0.2 s more it has flown 330, past 300, so it is gone.
            Assert.DoesNotContain(shot, g.World);

            Vector2 position = player.position;
            // P pauses, so 0.5 s of thrust leaves the player where it was; the second P resumes
            // play.
            g.Step(0.01f, Keys.P);
            g.Step(0.5f, Keys.Up);
            Assert.Equal(position, player.position);
            g.Step(0.01f, Keys.P);
            g.Step(0.1f, Keys.Up);
            Assert.NotEqual(position, player.position);
        }

        [Fact]
        public void EnemiesSpawnOutsideTheViewByWave()
        {
            TestGame g = new TestGame();
            g.StartPlaying();
            g.EnemySpawnTimer = g.EnemySpawnDelay;

            g.Step(1.5f);
            Assert.Empty(g.World.OfType<Enemy>());
            g.Step(0.5f);
            Enemy enemy = g.World.OfType<Enemy>().Single();
            // The first wave spawns beam enemies.
            Assert.Same(g.BeamEnemyBase, enemy.BaseObject);

            // Just outside a screen edge (half the view plus 16), facing in.
            Vector2 offset = enemy.position - g.cameraPosition;
            // 656 is half of 1280 plus 16 and 376 is half of 720 plus 16, so the enemy sits just
            // past a vertical or a horizontal edge.
            Assert.True(Math.Abs(offset.X) == 656 || Math.Abs(offset.Y) == 376);
            // A positive dot product between its heading and the direction back to the camera
            // means it faces into the view.
            Assert.True(Vector2.Dot(Game.Vector2FromAngle(enemy.rotation), -offset) > 0);

            g.GameTime = TimeSpan.FromSeconds(29);
            // A 2 s step from 29 s to 31 s spawns a star enemy; the one from 59 s to 61 s below
            // spawns a wave enemy.
            g.Step(2f);
            Assert.Same(g.StarEnemyBase, g.World.OfType<Enemy>().Last().BaseObject);

            g.GameTime = TimeSpan.FromSeconds(59);
            g.Step(2f);
            Assert.Same(g.WaveEnemyBase, g.World.OfType<Enemy>().Last().BaseObject);
        }

        [Fact]
        public void ShotsDamageTheOtherFactionAndEnemiesDropWrecks()
        {
            TestGame g = new TestGame();
            g.StartPlaying();

            // A star enemy (health 4) just ahead of the player, looking away.
            Enemy target = g.AddEnemy(g.StarEnemyBase, new Vector2(0, -20), 0);
            g.Step(0.01f, Keys.Space);
            Bullet shot = g.World.OfType<Bullet>().Single();
            g.Step(0.01f);
            // Health 4 drops to 3, so the player's shot does 1 damage and is used up by the hit.
            Assert.Equal(3f, target.health);
            Assert.DoesNotContain(shot, g.World);
            Assert.Equal(20f, g.Player.health);

            // A beam enemy fires down at the player through another enemy, which takes no damage.
            Enemy shooter = g.AddEnemy(g.BeamEnemyBase, new Vector2(0, -200), MathHelper.Pi);
            // The friend is 7 units in front of the shooter, on the line of fire to the player at
            // the origin.
            Enemy friend = g.AddEnemy(g.StarEnemyBase, new Vector2(0, -193), MathHelper.Pi);
            g.Step(0.01f);
            // A beam enemy's shot is two bullets.
            Assert.Equal(2, g.World.OfType<Bullet>().Count(b => b.owner == shooter));
            g.Step(0.01f);
            // No new bullets on the next frame: it has not reloaded yet.
            Assert.Equal(2, g.World.OfType<Bullet>().Count(b => b.owner == shooter));
            Assert.Equal(4f, friend.health);

            // Destroyed, it explodes for 1 s and then leaves; with drop chance 1 it leaves its gun.
            g.BeamEnemyBase.upgradeDropChance = 1;
            // One damage is enough to destroy a beam enemy.
            shooter.TakeDamage(1);
            g.Step(0.5f);
            Assert.Contains(shooter, g.World);
            g.Step(0.6f);
            // 1.1 s in all is past the 1 s explosion.
            Assert.DoesNotContain(shooter, g.World);
            Wreckage wreck = g.World.OfType<Wreckage>().Single();
            Assert.Same(g.BeamGunUpgrade.shotBase, wreck.upgrade.shotBase);
        }

        [Fact]
        public void WrecksBecomeGunsThatFireAndFlyOffAtDeath()
        {
            TestGame g = new TestGame();
            g.StartPlaying();
            Upgrade[] guns = { g.BeamGunUpgrade, g.StarGunUpgrade, g.WaveGunUpgrade, g.BeamGunUpgrade };

            foreach (Upgrade gun in guns)
            {
                // Each wreck placed on the player is picked up on the next step and leaves the
                // world.
                Wreckage wreck = g.BaseWreckage.ConstructInstance<Wreckage>();
                wreck.upgrade = gun;
                wreck.position = g.Player.position;
                wreck.AddToGame(g, Game.LayerId.World);
                g.Step(0.01f);
                Assert.DoesNotContain(wreck, g.World);
            }
            // Guns mount in pickup order, alternating right and left of the centre line, each pair
            // 10 units further out than the one before.
            Assert.Equal(new[] { 16f, -16f, 26f, -26f }, g.Player.upgrades.Select(u => u.relativeLocation.X));

            // Each gun fires its own shot; after 0.13 s only the wave gun (0.1 s) is ready again.
            g.Step(0.01f, Keys.Space);
            // The first bullet is the player's own (1 damage, 300 range, as above); then comes one
            // per gun in pickup order: beam 2/300, star 4/400, wave 3/600, beam 2/300.
            Assert.Equal(new[] { 1f, 2f, 4f, 3f, 2f }, g.World.OfType<Bullet>().Select(b => b.damage));
            Assert.Equal(new[] { 300f, 300f, 400f, 600f, 300f }, g.World.OfType<Bullet>().Select(b => b.range));
            g.Step(0.12f, Keys.Space);
            Assert.Equal(3f, g.World.OfType<Bullet>().Last().damage);
            Assert.Equal(6, g.World.OfType<Bullet>().Count());

            // 100 damage is far more than the player's 20 health.
            g.Player.TakeDamage(100);
            for (int i = 0; i < 10; i++) g.Step(0.05f);
            Assert.Empty(g.Player.upgrades);
            // After 0.5 s every gun has dropped off as a wreck, in the order it was mounted.
            Assert.Equal(guns.Select(u => u.shotBase), g.World.OfType<Wreckage>().Select(w => w.upgrade.shotBase));
        }

        [Fact]
        public void GameOverReturnsToTheMenuForAFreshRun()
        {
            TestGame g = new TestGame();
            g.StartPlaying();
            g.EnemySpawnTimer = 0;
            g.Step(0.01f, Keys.Space);
            // The spawned enemy, the fired bullet and a raised wave number give the fresh run
            // something to clear.
            g.EnemyWave = 2;

            g.Player.TakeDamage(100);
            // 25 steps of 0.05 s, 1.25 s in all, are enough for the player's destruction to reach
            // the Death state.
            for (int i = 0; i < 25; i++) g.Step(0.05f);
            Assert.Equal(State.Death, g.state);
            ChatBox box = g.Foreground.OfType<ChatBox>().Single(b => b.IsActive());

            g.Step(0.05f, Keys.Enter);
            // Enter has no effect while the death text is still typing.
            Assert.Equal(State.Death, g.state);
            // 200 steps cap the wait at 10 s of game time.
            for (int i = 0; i < 200 && !box.HasFinished(); i++) g.Step(0.05f);
            g.Step(0.05f, Keys.Enter);
            Assert.Equal(State.Menu, g.state);

            g.Step(0.01f);
            g.StartPlaying();
            g.Step(0.01f);
            Assert.Equal(20f, g.Player.health);
            Assert.Equal(0, g.EnemyWave);
            // The new run starts with full health, wave 0 and a world that holds only the player,
            // so the old run's enemy, bullet and wrecks are gone.
            Assert.Equal(g.Player, g.World.Single());
        }

        /// <summary>
        /// A bare object with collision radius 5 that counts its collision notifications; willing
        /// is what it answers to CanCollideWith.
        /// </summary>
        class Probe : GameObject
        {
            public bool willing = true;
            public int hits;

            public Probe() : base(new GameObjectBase { collisionRadius = 5 }) { }

            public override bool CanCollideWith(GameObject other) { return willing; }

            public override void NotifyCollision(GameObject other) { hits++; }
        }

        [Fact]
        public void EngineRemovesOnTheNextUpdateAndCollidesWithinALayer()
        {
            TestGame g = new TestGame();
            Probe a = new Probe(), b = new Probe(), c = new Probe(), far = new Probe();
            a.AddToGame(g, Game.LayerId.World);
            b.AddToGame(g, Game.LayerId.World);
            c.AddToGame(g, Game.LayerId.Foreground);
            far.AddToGame(g, Game.LayerId.World);
            // a and b are 9 apart, less than the 10 of their two radii, so they touch; far is 20
            // from a and touches nothing.
            b.position = new Vector2(9, 0);
            far.position = new Vector2(0, 20);

            g.Step(0.01f);
            // c overlaps a but lies in the foreground layer, so only objects in the same layer
            // collide.
            Assert.Equal(new[] { 1, 1, 0, 0 }, new[] { a.hits, b.hits, c.hits, far.hits });

            b.willing = false;
            // One unwilling object is enough to stop the collision for both, even though a is
            // still willing.
            g.Step(0.01f);
            Assert.Equal(new[] { 1, 1, 0, 0 }, new[] { a.hits, b.hits, c.hits, far.hits });

            a.RemoveFromGame();
            // Removal is deferred: a stays in the layer until the next update.
            Assert.Contains(a, g.World);
            g.Step(0.01f);
            Assert.DoesNotContain(a, g.World);
        }
    }
}
