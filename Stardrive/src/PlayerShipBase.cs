/*
 * Per-type player ship settings: speed, turn rate, the wreckage template spawned for each upgrade
 * on death, and main-gun shot data. The refire delay is in seconds.
 */
using Dynamic2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace Stardrive
{
    public class PlayerShipBase : ShipBase
    {
        public float speed;
        public float turnRate;

        public WreckageBase wreckageBase;

        // Shot attributes
        public Vector2 shotLocation;
        public GameObjectBase shotBase;
        public SoundEffect shotEffect;
        public float shotRange;
        public float shotSpeed;
        public float shotRefireDelay;
    }
}
