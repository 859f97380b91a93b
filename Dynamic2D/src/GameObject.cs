/*
 * Defines templates that hold shared sprite, animation, depth and radius settings, and the live
 * game objects built from them. A template creates an instance by reflection. AddToGame links the
 * instance into one of the Game's layer lists and copies the template values through
 * PostAddToGame. Each frame the Game calls Update and Draw on objects, and during collision tests
 * it calls CanCollide, CanCollideWith and NotifyCollision. RemoveFromGame only clears the active
 * flag; the Game unlinks the object later.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Dynamic2D
{
    public class GameObjectBase
    {
        public Type GameObjectType;

        public Sprite sprite;
        public Animation animation;

        public float collisionRadius;

        /// <summary>
        /// Looks up a constructor of GameObjectType that takes this template's runtime type and
        /// passes this template to it. If none is found, GetConstructor returns null and the Invoke
        /// call throws; the cast throws if the built object isn't a T.
        /// </summary>
        public T ConstructInstance<T>() where T : GameObject
        {
            return (T)GameObjectType.GetConstructor(new Type[] { GetType() }).Invoke(new object[] { this });
        }

        public float layerDepth = 0.5F;

        public GameObjectBase()
        {
        }
    }

    public class SimpleBackgroundBase : GameObjectBase
    {
        public SimpleBackgroundBase()
        {
        }
    }

    public class GameObject
    {
        public bool bActive;
        protected Game game;
        /// <summary>
        /// Created once per object and reused, so the object can sit in only one layer list at a
        /// time; LinkedList throws if the node is added while it is still linked.
        /// </summary>
        protected LinkedListNode<GameObject> gameObjectNode;

        public GameObjectBase BaseObject;

        public Sprite sprite;
        public AnimationInstance animation;

        /// <summary>
        /// Rotates by rotation, then scales, then offsets by position. With rotation PI/2, scale 2
        /// and position (10, 0), local (1, 0) becomes (10, 2).
        /// </summary>
        public Vector2 TransformLocalToWorld(Vector2 local)
        {
            Vector2 rotated = new Vector2((float)Math.Cos(rotation) * local.X + (float)-Math.Sin(rotation) * local.Y, (float)Math.Sin(rotation) * local.X + (float)Math.Cos(rotation) * local.Y);

            return rotated * scale + position;
        }

        public float layerDepth = 0.5F;
        public float scale = 1.0F;
        public float collisionRadius = 1.0F;
        public float rotation;
        public float rotVelocity;
        
        public Vector2 position = Vector2.Zero;
        public Vector2 velocity = Vector2.Zero;


        public GameObject(GameObjectBase _BaseObject)
        {
            BaseObject = _BaseObject;

            gameObjectNode = new LinkedListNode<GameObject>(this);
        }

        /// <summary>
        /// Any sprite, animation, layerDepth or collisionRadius set before this call is overwritten
        /// from the template by PostAddToGame.
        /// </summary>
        public void AddToGame(Game _game, Game.LayerId layerId)
        {
            bActive = true;
            game = _game;

            game.Layers[(int)layerId].GameObjects.AddLast(gameObjectNode);

            PostAddToGame();
        }

        public virtual void PostAddToGame()
        {
            sprite = BaseObject.sprite;
            animation = new AnimationInstance(BaseObject.animation);
            layerDepth = BaseObject.layerDepth;
            collisionRadius = BaseObject.collisionRadius;
        }

        public void RemoveFromGame()
        {
            bActive = false;

            // Remove will occur during Update loop to protect iterators in the game layers
        }

        public virtual void PostRemoveFromGame()
        {
            game = null;
        }

        public bool IsActive()
        {
            return bActive;
        }

        /// <summary>
        /// Explicit Euler step with velocity in units per second, so a velocity of (60, 0) over
        /// 1/60 s moves the object one unit.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            position += velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
            rotation += rotVelocity * (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (animation.Animation != null)
            {
                animation.Update(gameTime.ElapsedGameTime);
            }
        }

        /// <summary>
        /// If both an animation and a static sprite are set, both are drawn. A default Sprite has a
        /// null texture and is skipped.
        /// </summary>
        public virtual void Draw(GameTime gameTime)
        {
            if (animation.Animation != null)
            {
                animation.Draw(game, position, rotation, scale, layerDepth);
            }

            if (sprite.texture != null)
            {
                game.DrawObject(sprite, position, rotation, scale, layerDepth);
            }
        }

        /// <summary>
        /// A zero or negative radius keeps the object out of collision tests entirely.
        /// </summary>
        public virtual bool CanCollide() { return collisionRadius > 0; }
        
        public virtual bool CanCollideWith(GameObject other) { return true; }

        public virtual void NotifyCollision(GameObject other) {}
    }

    public class SimpleBackground : GameObject
    {
        public SimpleBackground(SimpleBackgroundBase BaseSimpleBackground)
            : base(BaseSimpleBackground)
        {
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// Ignores position and scale: the source rectangle is shifted by the camera position and
        /// stretched over the viewport. sprite is this object's own struct copy from PostAddToGame,
        /// so the template's sprite keeps its original offset.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // It's always the same size, just offset by the camera
            sprite.sourceRect.X = (int)game.cameraPosition.X;
            sprite.sourceRect.Y = (int)game.cameraPosition.Y;
            
            game.DrawBackground(sprite, rotation, layerDepth);
        }

        public override bool CanCollide() { return false; }
    }

}
