/*
 * Bullet damage is defined on a template and copied into each bullet when it is constructed. A
 * bullet records where it was added to the game and removes itself once it has travelled `range`
 * from that point. It collides only with ships of a different faction, and on a hit it damages the
 * ship and removes itself. The creator sets range, faction, position and velocity before
 * AddToGame.
 */
using Dynamic2D;
using Microsoft.Xna.Framework;

namespace Stardrive
{
    public class BulletBase : GameObjectBase
    {
        /// <summary>
        /// Default damage per hit, copied into every Bullet built from this template.
        /// </summary>
        public float damage = 1;

    }

    public class Bullet : Dynamic2D.Bullet
    {
        public Vector2 origin;

        // Bullet range
        public float range;

        // Bullet damage amount
        public float damage;

        // Bullet faction
        public StardriveGame.Faction faction;

        public Bullet(BulletBase _BaseBullet)
            : base(_BaseBullet)
        {
            damage = _BaseBullet.damage;
        }

        // Implement PostAddToGame
        public override void PostAddToGame()
        {
            base.PostAddToGame();

            // Position must already be set before AddToGame, as Shoot does, or the range is
            // measured from the wrong point.
            origin = position;
        }

        // Implement Update 
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Compares squared values, so no square root is needed: with range 300 the bullet is
            // removed once the squared distance reaches 90000. A range of 0 removes it on its
            // first update.
            if (Vector2.DistanceSquared(position, origin) >= range * range)
            {
                this.RemoveFromGame();
            }
        }

        // Implement CanCollideWith
        public override bool CanCollideWith(GameObject other)
        {
            // Non-ships and same-faction ships never collide.
            if (other is Ship && ((Ship)other).faction != this.faction)
            {
                return true;
            }

            return false;
        }

        // Implement NotifyCollision
        public override void NotifyCollision(GameObject other)
        {
            // Damage ship and remove bullet
            if (other is Ship)
            {
                ((Ship)other).TakeDamage(damage);
                this.RemoveFromGame();
            }
        }
    }
}
