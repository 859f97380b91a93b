/*
 * Makes a game object that refuses collision pairing with its own owner object; every other object
 * stays eligible.
 */
namespace Dynamic2D
{
    public abstract class Bullet : GameObject
    {
        public GameObject owner;

        public Bullet(GameObjectBase _BaseObject)
            : base(_BaseObject)
        {
        }

        public override bool CanCollideWith(GameObject other)
        {
            return other != owner;
        }
    }
}
