/*
 * Defines enemy ships in two layers: ShipBase and EnemyBase hold shared settings, and Ship and
 * Enemy are live objects that cast BaseObject back to those types when they need a setting. Ship
 * copies its health and builds its explosion only in PostAddToGame. TakeDamage calls Destroy when
 * health reaches zero, and Update then plays the explosion and removes the ship once it ends. Each
 * frame, Enemy turns toward the player, fires from every shot location when the player is in range
 * and in front, and when destroyed may leave wreckage carrying an upgrade.
 */
using System;
using System.Linq;

using Dynamic2D;
using Game = Dynamic2D.Game;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Stardrive
{
    public class ShipBase : GameObjectBase
    {
        /// <summary>
        /// Copied into each Ship when it is constructed.
        /// </summary>
        public StardriveGame.Faction faction;

        public float health;

        public Animation explosion;
        public SoundEffect explosionSound;

        public Sprite thrust;
        /// <summary>
        /// Local offset, moved into world space with TransformLocalToWorld when the thrust sprite
        /// is drawn.
        /// </summary>
        public Vector2 thrustPosition = new Vector2(0.0f, 7.0f);
    }

    public class EnemyBase : ShipBase
    {
        /// <summary>
        /// Length of the velocity that Enemy.Update sets along the ship's facing each frame.
        /// </summary>
        public float speed = 0.0f;

        /// <summary>
        /// Largest size that Enemy.Update lets rotVelocity take, in either direction.
        /// </summary>
        public float turnRate = 0.0f;

        /// <summary>
        /// Local offsets; each volley spawns one bullet at each entry.
        /// </summary>
        public Vector2[] shotLocations;

        public BulletBase shotBase;
        public SoundEffect shotEffect;

        public float shotRange;
        public float shotSpeed;
        /// <summary>
        /// In seconds, because the refire timer is reduced by ElapsedGameTime.TotalSeconds.
        /// </summary>
        public float shotRefireDelay;

        /// <summary>
        /// Half-width of the firing cone in radians; 0.5 allows about 28.6 degrees either side of
        /// the ship's facing.
        /// </summary>
        public float shotAngle = 0.5f;

        public WreckageBase wreckageBase;
        public Sprite upgradeSprite;
        public Upgrade upgrade;
        /// <summary>
        /// Compared with NextDouble in [0, 1); 0.05 drops wreckage for about one destroyed enemy in
        /// 20.
        /// </summary>
        public float upgradeDropChance = 0.05f;
    }

    public class Ship : GameObject
    {
        public StardriveGame.Faction faction;

        public float health;

        public AnimationInstance explosion;

        public bool bThrust = true;

        public Ship(ShipBase BaseShip) : base(BaseShip)
        {
            faction = BaseShip.faction; //keep a copy of the faction in GameObject for performance savings
        }

        public override void PostAddToGame()
        {
            base.PostAddToGame();

            ShipBase BaseShip = (ShipBase)BaseObject;

            // Health is set here and not in the constructor, so it stays 0 until the ship is added
            // to the game.
            health = BaseShip.health;
            explosion = new AnimationInstance(BaseShip.explosion);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // A dead ship stays in the game while its explosion plays, and it is removed when
            // there is no animation or the animation has ended.
            if (health <= 0.0f)
            {
                if (explosion.Animation != null)
                    explosion.Update(gameTime.ElapsedGameTime);

                if (explosion.Animation == null || explosion.HasEnded())
                    RemoveFromGame();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (health > 0)
            {
                base.Draw(gameTime);

                ShipBase BaseShip = (ShipBase)BaseObject;

                if (bThrust && BaseShip.thrust.texture != null)
                    game.DrawObject(BaseShip.thrust, TransformLocalToWorld(BaseShip.thrustPosition), this.rotation, this.scale, this.layerDepth);
            }
            else
            {
                if (explosion.Frame < 3) //This prevents the ship from being drawn twice (one under the explosion, one over). This only works when there are three frames in the explosion.
                    base.Draw(gameTime);

                explosion.Draw(game, this.position, this.rotation, this.scale, this.layerDepth);
            }
        }

        /// <summary>
        /// Hits are ignored once health is at or below zero, so Destroy runs only on the hit that
        /// crosses zero; health 10 taking 15 goes to -5 and explodes, and later hits do nothing.
        /// </summary>
        public virtual void TakeDamage(float damage)
        {
            if (health > 0)
            {
                health -= damage;

                if (health <= 0)
                    Destroy();
            }
        }

        public virtual void Destroy()
        {
            ShipBase BaseShip = (ShipBase)BaseObject;

            if (BaseShip.explosionSound != null)
                BaseShip.explosionSound.Play();
        }
    }

    public class Enemy : Ship
    {
        public float shotRefireTimer;

        private bool bShoot;

        public Enemy(EnemyBase BaseEnemy) : base(BaseEnemy)
        {
        }

        public override void Update(GameTime gameTime)
        {
            EnemyBase BaseEnemy = (EnemyBase)BaseObject;

            bShoot = false;
            // Steering and firing are skipped while the enemy is dead or the player is inactive,
            // and the refire timer is paused then too.
            if (health > 0 && ((StardriveGame)game).Player.IsActive())
            {
                Vector2 playerDiff = (((StardriveGame)game).Player.position - this.position);

                float angleOffset = Game.AngleFromVector2(playerDiff);
                // WrapAngle brings the difference into [-pi, pi] so the ship turns the short way;
                // facing -3.0 with a target at 3.0 gives 6.0, which wraps to about -0.28.
                angleOffset = MathHelper.WrapAngle(angleOffset - this.rotation);

                // Turn speed follows the remaining angle, capped at turnRate, so the ship slows
                // its turn as it lines up.
                rotVelocity = MathHelper.Clamp(angleOffset, -BaseEnemy.turnRate, BaseEnemy.turnRate);

                this.velocity = Game.Vector2FromAngle(this.rotation) * BaseEnemy.speed;

                // Squared lengths are compared so no square root is needed.
                if (playerDiff.LengthSquared() < BaseEnemy.shotRange * BaseEnemy.shotRange
                    && Math.Abs(angleOffset) < BaseEnemy.shotAngle)
                {
                    bShoot = true;
                }

                // The timer can go below zero; Shoot resets it to the full delay on its next
                // volley.
                shotRefireTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (bShoot)
                    Shoot();
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        public override void Destroy()
        {
            base.Destroy();

            EnemyBase BaseEnemy = (EnemyBase)BaseObject;

            if ((float)game.random.NextDouble() < BaseEnemy.upgradeDropChance)
            {
                // Wreckage is made if either sprite has a texture. The wreck shows the separate
                // upgrade sprite when it has one, else the upgrade's own sprite.
                if (BaseEnemy.upgradeSprite.texture != null || BaseEnemy.upgrade.sprite.texture != null)
                {
                    Wreckage wreckage = BaseEnemy.wreckageBase.ConstructInstance<Wreckage>();
                    wreckage.upgrade = BaseEnemy.upgrade;
                    wreckage.faction = this.faction;
                    wreckage.position = this.position;
                    wreckage.rotation = this.rotation;
                    // The wreck drifts at a quarter of the ship's speed.
                    wreckage.velocity = this.velocity / 4;
                    // Random spin between -5 and 5.
                    wreckage.rotVelocity = MathHelper.Lerp(-5.0f, 5.0f, (float)game.random.NextDouble());
                    wreckage.AddToGame(game, StardriveGame.LayerId.World);

                    wreckage.sprite = BaseEnemy.upgradeSprite.texture != null ? BaseEnemy.upgradeSprite : BaseEnemy.upgrade.sprite;
                    // The wreck reuses the enemy's explosion animation.
                    wreckage.explosion.Animation = this.explosion.Animation;
                }
            }
        }

        private void Shoot()
        {
            // A volley plays one sound, however many shot locations there are.
            if (shotRefireTimer <= 0.0f)
            {
                EnemyBase BaseEnemy = (EnemyBase)BaseObject;
                shotRefireTimer = BaseEnemy.shotRefireDelay;

                BaseEnemy.shotEffect.Play();

                foreach (Vector2 offset in BaseEnemy.shotLocations)
                {
                    Bullet bullet = BaseEnemy.shotBase.ConstructInstance<Bullet>();
                    bullet.owner = this;
                    bullet.faction = this.faction;
                    bullet.position = TransformLocalToWorld(offset);
                    bullet.rotation = this.rotation;
                    // The bullet keeps the ship's velocity: a ship moving 50 forward with
                    // shotSpeed 200 gives a bullet speed of 250.
                    bullet.velocity = velocity + Game.Vector2FromAngle(this.rotation) * BaseEnemy.shotSpeed;
                    // Bullets fly as far as the distance at which the enemy starts firing.
                    bullet.range = BaseEnemy.shotRange;

                    bullet.AddToGame(game, StardriveGame.LayerId.World);
                }
            }
        }
    }
}
