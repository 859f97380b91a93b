/*
 * Checks single engine and game rules in isolation: the angle convention and local-to-world
 * transform, sprite-sheet animation timing, chat-box typing speed, enemy steering and firing, and
 * one-time destruction. Tests that need the game build a TestGame and mostly step it with small
 * fixed times so that each rule's numbers can be checked exactly.
 */
using System;
using System.Linq;
using Dynamic2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Game = Dynamic2D.Game;

namespace Stardrive.Tests
{
    public class RuleTests
    {
        [Fact]
        public void AnglesPointUpAndLocalPointsTurnWithTheObject()
        {
            Assert.Equal(0f, Game.Vector2FromAngle(0).X, 5);
            // Angle 0 is the unit vector (0, -1), straight up on screen.
            Assert.Equal(-1f, Game.Vector2FromAngle(0).Y, 5);
            // A quarter turn points right, so positive angles turn clockwise on screen.
            Assert.Equal(1f, Game.Vector2FromAngle(MathHelper.PiOver2).X, 5);
            // Converting back gives the same angle for negative and for positive input.
            Assert.Equal(-2.5f, Game.AngleFromVector2(Game.Vector2FromAngle(-2.5f)), 4);
            Assert.Equal(1.5f, Game.AngleFromVector2(Game.Vector2FromAngle(1.5f)), 4);

            // A quarter turn clockwise takes the nose (0, -10) to the right, doubled and offset.
            GameObject ship = new GameObject(new GameObjectBase());
            ship.position = new Vector2(100, 50);
            ship.rotation = MathHelper.PiOver2;
            ship.scale = 2;
            Vector2 nose = ship.TransformLocalToWorld(new Vector2(0, -10));
            Assert.Equal(120f, nose.X, 3);
            // (0, -10) doubled is (0, -20); a quarter turn clockwise makes it (20, 0); adding
            // (100, 50) gives (120, 50).
            Assert.Equal(50f, nose.Y, 3);
        }

        [Fact]
        public void AnimationStepsByFpsAndRepeatsOrEnds()
        {
            TestGame g = new TestGame();
            // A 40 by 30 sheet cut into 4 columns and 3 rows gives twelve 10 by 10 frames, played
            // at 10 fps.
            Animation animation = new Animation(new Texture2D(g.GraphicsDevice, 40, 30), 4, 3, 10);

            // Frames are numbered row by row: column 1 of row 2 is frame 9.
            Assert.Equal(new Rectangle(10, 20, 10, 10), animation.Sprites[9].sourceRect);

            // 0.25 s at 10 fps is frame 2 and keeps 0.05 s, which the next 0.06 s completes.
            AnimationInstance once = new AnimationInstance(animation);
            once.Update(TimeSpan.FromSeconds(0.25));
            // Frame 9 is row 2 times 4 columns plus column 1, so its rectangle starts at (10, 20).
            Assert.Equal(2, once.Frame);
            once.Update(TimeSpan.FromSeconds(0.06));
            // The kept 0.05 s plus 0.06 s is 0.11 s, at least one 0.1 s frame, so one more frame
            // shows.
            Assert.Equal(3, once.Frame);
            Assert.False(once.HasEnded());
            once.Update(TimeSpan.FromSeconds(0.9));
            // 1.21 s in all is past the 1.2 s that twelve frames take, so a non-repeating
            // animation has ended.
            Assert.True(once.HasEnded());

            animation.bRepeat = true;
            AnimationInstance looped = new AnimationInstance(animation);
            looped.Update(TimeSpan.FromSeconds(1.3));
            // 1.3 s is 13 frames; with 12 frames it wraps round to frame 1.
            Assert.Equal(1, looped.Frame);
            Assert.False(looped.HasEnded());
        }

        static int StepsToType(TestGame g, ChatBox box, params Keys[] keys)
        {
            int steps = 0;
            // Steps of 0.025 s with the given keys held, until the box has shown its whole text.
            for (; !box.HasFinished(); steps++) g.Step(0.025f, keys);
            return steps;
        }

        [Fact]
        public void ChatBoxTypesFromItsStartFasterWithEnterHeld()
        {
            TestGame g = new TestGame();
            g.Step(0.01f, Keys.Enter);
            while (!g.Foreground.OfType<ChatBox>().Any(b => b.IsActive())) g.Step(0.025f);
            ChatBox box = g.Foreground.OfType<ChatBox>().Single();

            // 41 characters after the speaker at 0.07 s each take 2.87 s, 115 steps of 0.025 s.
            Assert.Equal(41, box.text.Length - box.start);
            Assert.Equal(115, StepsToType(g, box));

            // With Enter held a step counts 0.1 s, but still shows one character.
            do g.Step(0.025f); while (!box.IsActive() || box.HasFinished());
            Assert.Equal(18, box.text.Length - box.start);
            Assert.Equal(18, StepsToType(g, box, Keys.Enter));
        }

        [Fact]
        public void EnemyTurnsTheShortWayAtItsTurnRateAndFiresOnlyInRangeAndAim()
        {
            TestGame g = new TestGame();
            g.StartPlaying();
            g.BeamEnemyBase.turnRate = 1;

            // The player lies 3/4 pi clockwise (5/4 pi anticlockwise) from its heading.
            Enemy turner = g.AddEnemy(g.BeamEnemyBase, new Vector2(200, 0), 3 * MathHelper.PiOver4);
            // Range 300, aim within 0.5 of the heading.
            Enemy aimed = g.AddEnemy(g.BeamEnemyBase, new Vector2(0, -200), MathHelper.Pi - 0.4f);
            Enemy tooFar = g.AddEnemy(g.BeamEnemyBase, new Vector2(0, -400), MathHelper.Pi);
            Enemy offAim = g.AddEnemy(g.BeamEnemyBase, new Vector2(0, 200), 0.6f);
            g.Step(0.001f);

            // 3/4 pi clockwise is the shorter way, so it turns clockwise at its full rate of 1.
            Assert.Equal(1f, turner.rotVelocity);
            // Its speed is 300 even while it is still turning toward the player.
            Assert.Equal(300f, turner.velocity.Length(), 2);
            Assert.Equal(2, g.World.OfType<Bullet>().Count(b => b.owner == aimed));
            // tooFar is 400 away, past the 300 range; offAim has the player straight up (angle 0)
            // but heads 0.6 away from it, more than 0.5; turner is 3/4 pi off.
            Assert.DoesNotContain(g.World.OfType<Bullet>(), b => b.owner == tooFar || b.owner == offAim || b.owner == turner);
        }

        [Fact]
        public void ShipIsDestroyedOnceAndLeavesAtOnceWithoutExplosion()
        {
            TestGame g = new TestGame();
            g.StartPlaying();
            g.BeamEnemyBase.upgradeDropChance = 1;

            // Two hits on one frame: one destruction, so one wreck.
            Enemy enemy = g.AddEnemy(g.BeamEnemyBase, new Vector2(500, 500), 0);
            enemy.TakeDamage(1);
            enemy.TakeDamage(1);
            // The second hit lands on an enemy that is already destroyed and drops no second
            // wreck.
            Assert.Single(g.World.OfType<Wreckage>());

            Wreckage bare = g.BaseWreckage.ConstructInstance<Wreckage>();
            bare.position = new Vector2(-500, 500);
            bare.AddToGame(g, Game.LayerId.World);
            bare.TakeDamage(20);
            g.Step(0.01f);
            // A wreck is gone one step after it is destroyed, with no explosion time.
            Assert.DoesNotContain(bare, g.World);
            // The enemy hit earlier is still in its 1 s explosion and stays.
            Assert.Contains(enemy, g.World);
        }
    }
}
