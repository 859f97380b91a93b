/*
 * Upgrade describes an extra gun and its thrust visuals. UpgradeEntry places one at a
 * ship-relative offset with its own refire timer. Wreckage is a Ship carrying an Upgrade;
 * PlayerShip spawns it on death and absorbs it on collision.
 */
using Dynamic2D;
using Microsoft.Xna.Framework;

namespace Stardrive
{
    // Upgrade struct
    public struct Upgrade
    {
        public Sprite sprite;
        public BulletBase shotBase;
        public Microsoft.Xna.Framework.Audio.SoundEffect shotEffect;
        public float shotRange;
        public float shotSpeed;
        public float shotRefireDelay;

        public Sprite thrust;
        public Vector2 thrustPosition;
    }

    public struct UpgradeEntry
    {
        public Upgrade upgrade;
        public Vector2 relativeLocation;
        public float shotRefireTimer;
    }

    // Wreckage class
    public class Wreckage : Ship
    {
        public Upgrade upgrade;

        public Wreckage(WreckageBase BaseWreckage) : base (BaseWreckage)
        {

        }

        // Implement Update
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        // Implement Draw
        public override void Draw(GameTime gameTime)
        {
            // Drawing stops from explosion frame 3, the same frame at which PlayerShip spawns its
            // wrecks.
            if (explosion.Frame < 3)
            {
                base.Draw(gameTime);
            }
        }
    }
}
