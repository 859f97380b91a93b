/*
 * A player ship that collects extra guns from wreckage. While alive, Update rebuilds velocity and
 * spin from input every frame, using the gamepad whenever it has input and the keyboard otherwise.
 * It counts down the main and per-upgrade refire timers and fires when asked. After death, once
 * the explosion reaches frame 3, each upgrade is thrown out as a spinning Wreckage and the list is
 * cleared. Draw overlays upgrade sprites, and their thrust while thrusting, at each upgrade's
 * local offset. Touching a Wreckage adds its upgrade in the next side slot.
 */
using System;
using System.Collections.Generic;
using Dynamic2D;
using Game = Dynamic2D.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Stardrive
{
    public class PlayerShip : Ship
    {

        // Shot info
        public float shotRefireTimer;
        /// <summary>
        /// UpgradeEntry is a struct, and a List indexer returns a copy. Entries are therefore read,
        /// changed and written back rather than edited in place.
        /// </summary>
        public List<UpgradeEntry> upgrades = new List<UpgradeEntry>();

        public PlayerShip(PlayerShipBase BasePlayerShip)
            :  base(BasePlayerShip)
        {
            
        }

        // Implement Update
        public override void Update(GameTime gameTime)
        {
            PlayerShipBase basePlayerShip = (PlayerShipBase)this.BaseObject;
            
            // Cleared each frame and set only while thrust input is held; Draw reads it to show
            // upgrade thrust.
            this.bThrust = false;
            bool bShooting = false;
            if (health > 0)
            {
                // Motion is rebuilt from input every frame, so the ship stops as soon as input
                // stops, with no drift.
                this.velocity = Vector2.Zero;
                this.rotVelocity = 0.0f;

                // Control Ship
                Vector2 LeftStick = game.gamePadState.ThumbSticks.Left;
                // Any stick, right-trigger or A input makes the gamepad the only control source
                // for this frame.
                if (LeftStick != Vector2.Zero || game.gamePadState.Triggers.Right != 0 || game.gamePadState.IsButtonDown(Buttons.A))
                {
                    if (LeftStick != Vector2.Zero)
                    {
                        // Only the stick's X axis steers; -1..1 scales the turn rate.
                        this.rotVelocity = LeftStick.X * basePlayerShip.turnRate;
                    }

                    if (game.gamePadState.Triggers.Right > 0)
                    {
                        // The trigger's 0..1 scales speed: with a trigger at 0.5 and speed 200,
                        // the ship moves at 100 along its facing.
                        this.velocity = game.gamePadState.Triggers.Right * Game.Vector2FromAngle(rotation) * basePlayerShip.speed;
                        this.bThrust = true;
                    }

                    if (game.gamePadState.IsButtonDown(Buttons.A))
                    {
                        bShooting = true;
                    }


                    
                }
                else
                {
                    // Handle keyboard if controller is inactive

                    // Update rotation
                    if (game.keyboardState.IsKeyDown(Keys.Left))
                    {
                        this.rotVelocity = -basePlayerShip.turnRate;
                    }
                    if (game.keyboardState.IsKeyDown(Keys.Right))
                    {
                        // If Left and Right are both held, Right wins because it is assigned last.
                        this.rotVelocity = basePlayerShip.turnRate;
                    }

                    // Update Velocity to face forward
                    if (game.keyboardState.IsKeyDown(Keys.Up))
                    {
                        this.velocity = Game.Vector2FromAngle(rotation) * basePlayerShip.speed;
                        this.bThrust = true;
                    }

                    if (game.keyboardState.IsKeyDown(Keys.Space))
                    {
                        bShooting = true;
                    }
                }
                
                // Update Shot Refire Timer
                if (this.shotRefireTimer > 0)
                {
                    // The timer may go below zero; Shoot then resets it to the full delay.
                    this.shotRefireTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                }

                // Update Upgrade Shot Timers
                for (int i = 0; i < upgrades.Count; i++)
                {
                    // Each upgrade gun keeps its own countdown, independent of the main gun.
                    if (upgrades[i].shotRefireTimer > 0)
                    {
                        UpgradeEntry updated = upgrades[i];
                        updated.shotRefireTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                        upgrades[i] = updated;
                    }
                }

                // If shooting
                if (bShooting)
                {
                    Shoot();
                }
            }
            else if (upgrades.Count > 0)
            {
                // If dead and there are wrecks
                if (explosion.Frame >= 3)
                {
                    // The upgrade list is cleared afterwards, so wrecks spawn only once per death.
                    foreach (UpgradeEntry u in upgrades)
                    {
                        Wreckage wreck = basePlayerShip.wreckageBase.ConstructInstance<Wreckage>();

                        wreck.upgrade = u.upgrade;
                        wreck.faction = this.faction;
                        wreck.position = this.TransformLocalToWorld(u.relativeLocation);
                        wreck.rotation = this.rotation;
                        wreck.velocity = this.velocity;
                        // Direction from the ship's centre to the wreck, used to push wrecks
                        // outward.
                        Vector2 delta = wreck.position - this.position;
                        delta.Normalize();
                        // The outward push grows with lateral offset: an upgrade at X 16 gains 16
                        // × 12.5 = 200 on top of the ship's velocity.
                        wreck.velocity += delta * Math.Abs(u.relativeLocation.X) * 12.5f;

                        // Random spin in -5..5.
                        wreck.rotVelocity = MathHelper.Lerp(-5, 5, (float)game.random.NextDouble());

                        wreck.AddToGame(game, Game.LayerId.World);
                        // Replaces the wreckage template's look with the upgrade's sprite and the
                        // ship's explosion animation.
                        wreck.sprite = u.upgrade.sprite;
                        wreck.explosion.Animation = this.explosion.Animation;
                    }


                    upgrades.Clear();
                }
            }
            // Runs last, so this frame's velocity and spin are applied in both the alive and dead
            // branches.
            base.Update(gameTime);
            
        }

        // Implement Draw
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            if (health > 0)
            {
                foreach (UpgradeEntry u in upgrades)
                {
                    // Draw ship
                    game.DrawObject(u.upgrade.sprite, this.TransformLocalToWorld(u.relativeLocation), rotation, scale, layerDepth);

                    // Draw thrust
                    if (bThrust)
                    {
                        // thrustPosition is relative to the upgrade's own offset.
                        game.DrawObject(u.upgrade.thrust, this.TransformLocalToWorld(u.relativeLocation + u.upgrade.thrustPosition), rotation, scale, layerDepth);
                    }
                }
            }
            else
            {
                // While dead, upgrades are drawn without thrust until they are turned into
                // wreckage.
                foreach (UpgradeEntry u in upgrades)
                {
                    game.DrawObject(u.upgrade.sprite, this.TransformLocalToWorld(u.relativeLocation), rotation, scale, layerDepth);
                }
            }
        }

        // Implement NotifyCollision
        public override void NotifyCollision(GameObject other)
        {
            if (other is Wreckage)
            {
                Wreckage wreck = (Wreckage)other;

                // Convert upgrade type into relative 
                UpgradeEntry newUpgrade;
                newUpgrade.upgrade = wreck.upgrade;
                // A zero timer lets the new gun fire on the next shot.
                newUpgrade.shotRefireTimer = 0;
                // Slots alternate sides and widen in pairs: counts 0, 1, 2, 3 give X 16, -16, 26,
                // -26.
                newUpgrade.relativeLocation = new Vector2((upgrades.Count / 2) * 10 + 16, 0);
                if (upgrades.Count % 2 == 1)
                {
                    newUpgrade.relativeLocation = -newUpgrade.relativeLocation;
                }
                upgrades.Add(newUpgrade);


                // Remove old wreckage
                wreck.RemoveFromGame();
            }
        }

        // Shoot
        private void Shoot()
        {
            // The main gun is gated only by its own timer; upgrade guns are checked separately
            // below.
            if (shotRefireTimer <= 0)
            {
                PlayerShipBase basePlayerShip = (PlayerShipBase)this.BaseObject;
                // Do refire stuff
                shotRefireTimer = basePlayerShip.shotRefireDelay;
                basePlayerShip.shotEffect.Play();
                Bullet shot = basePlayerShip.shotBase.ConstructInstance<Bullet>();
                shot.owner = this;
                shot.faction = this.faction;
                shot.position = this.TransformLocalToWorld(basePlayerShip.shotLocation);
                shot.rotation = this.rotation;
                // Shots inherit the ship's velocity, so their speed stays relative to a moving
                // ship.
                shot.velocity = velocity + Game.Vector2FromAngle(rotation) * basePlayerShip.shotSpeed;
                shot.range = basePlayerShip.shotRange;
                shot.AddToGame(game, Game.LayerId.World);
            }

            // Every ready upgrade gun fires in the same call, each from its own slot.
            for (int i = 0; i < upgrades.Count; i++)
            {
                // Check Refire
                if (upgrades[i].shotRefireTimer <= 0)
                {
                    UpgradeEntry updated = upgrades[i];
                    updated.shotRefireTimer = updated.upgrade.shotRefireDelay;
                    upgrades[i] = updated;

                    // Upgrade shots take the ship's faction, like the main gun's shot, and their
                    // sound plays only when one is set.
                    Bullet shot = updated.upgrade.shotBase.ConstructInstance<Bullet>();
                    shot.owner = this;
                    shot.faction = this.faction;
                    shot.position = this.TransformLocalToWorld(updated.relativeLocation);
                    shot.rotation = this.rotation;
                    shot.velocity = velocity + Game.Vector2FromAngle(rotation) * updated.upgrade.shotSpeed;
                    shot.range = updated.upgrade.shotRange;
                    shot.AddToGame(game, Game.LayerId.World);
                    if (updated.upgrade.shotEffect != null)
                        updated.upgrade.shotEffect.Play();
                }
            }
        }
    }
}
