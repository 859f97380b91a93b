/*
 * Runs the frame loop for a layered 2D scene: it polls input, advances game objects, tests circle
 * collisions and draws every layer through one shared SpriteBatch. Objects live in three linked
 * lists indexed by LayerId. Objects only flag themselves inactive, and Update unlinks them after
 * the per-frame update pass. Each Update shifts current input to previous; then, only while the
 * window is active, it calls PreUpdateGame, and unless paused runs collisions, object updates,
 * removals and finally UpdateGame. Draw renders layers in enum order, and the DrawObject helpers
 * convert world positions to screen positions using cameraPosition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Dynamic2D
{
    public class Game : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphicsManager;
        public SpriteBatch spriteBatch { get; protected set; }
        
        /// <summary>
        /// When true, objects are not collided, updated or removed and GameTime stops, but input
        /// polling, PreUpdateGame and drawing go on, so pause can still be toggled from
        /// PreUpdateGame.
        /// </summary>
        public bool bPause = false;

        /// <summary>
        /// Sum of ElapsedGameTime over frames where the window was active and the game was not
        /// paused.
        /// </summary>
        public TimeSpan GameTime = TimeSpan.Zero;

        /// <summary>
        /// Each pair holds this frame's and last frame's state, shifted at the top of Update, so
        /// derived classes can detect presses by comparing the two.
        /// </summary>
        public GamePadState gamePadState, prevGamePadState;
        public KeyboardState keyboardState, prevKeyboardState;
        public MouseState mouseState, prevMouseState;

        /// <summary>
        /// Values double as indices into Layers, and their order is the order of collision, update
        /// and draw passes.
        /// </summary>
        public enum LayerId
        {
            Background = 0,     // Persistent background images, e.g. a starfield in a space game
            World,              // Interactive objects, e.g. ships
            Foreground,         // Temporary graphics effects, e.g. explosions
        }

        public struct Layer
        {
            public LinkedList<GameObject> GameObjects;
            public SamplerState SamplerState;
        }; // Layers[LayerId];

        /// <summary>
        /// One Layer per LayerId value, so adding an enum member grows the array, but the
        /// constructor still has to create that layer's list.
        /// </summary>
        public Layer[] Layers = new Layer[Enum.GetValues(typeof(LayerId)).Length];

        public Random random = new Random();

        public Vector2 cameraPosition = Vector2.Zero;

        /// <summary>
        /// Angle 0 maps to (0, -1), which is up on screen where Y grows downward, and angles turn
        /// clockwise: PI/2 gives (1, 0).
        /// </summary>
        public static Vector2 Vector2FromAngle(float fAngle)
        {
            return new Vector2((float)Math.Sin(fAngle), (float)-Math.Cos(fAngle));
        }

        /// <summary>
        /// Inverse of Vector2FromAngle: Atan2(X, -Y) returns 0 for (0, -1) and PI/2 for (1, 0); the
        /// vector's length doesn't affect the result.
        /// </summary>
        public static float AngleFromVector2(Vector2 vector)
        {
            return (float)Math.Atan2(vector.X, -vector.Y);
        }

        public Game()
        {
            graphicsManager = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            Layer background = new Layer();
            background.GameObjects = new LinkedList<GameObject>();
            // Wrap addressing lets SimpleBackground shift its source rectangle past the texture
            // edge and have the texture tile.
            background.SamplerState = SamplerState.LinearWrap;
            Layers[(int)LayerId.Background] = background;

            Layer world = new Layer();
            world.GameObjects = new LinkedList<GameObject>();
            world.SamplerState = SamplerState.LinearClamp;
            Layers[(int)LayerId.World] = world;

            Layer foreground = new Layer();
            foreground.GameObjects = new LinkedList<GameObject>();
            foreground.SamplerState = SamplerState.LinearClamp;
            Layers[(int)LayerId.Foreground] = foreground;
        }

        protected override void Initialize()
        {
            graphicsManager.PreferredBackBufferWidth = 1280;
            graphicsManager.PreferredBackBufferHeight = 720;

            // ApplyChanges before base.Initialize, so the device starts at 1280x720 with
            // multisampling.
            graphicsManager.PreferMultiSampling = true;
            graphicsManager.ApplyChanges();

            base.Initialize();

            // Created after base.Initialize, which sets up the GraphicsDevice; it is available
            // from the first Update and Draw on.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Scales the volume of every SoundEffect played afterwards.
            SoundEffect.MasterVolume = 0.3F;
        }

        protected override void LoadContent()
        {
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Input is sampled even when the window is inactive or the game is paused, so a
            // previous/current pair always spans exactly one frame.
            prevGamePadState = gamePadState;
            gamePadState = GamePad.GetState(PlayerIndex.One, GamePadDeadZone.Circular);

            prevKeyboardState = keyboardState;
            keyboardState = Keyboard.GetState(PlayerIndex.One);

            prevMouseState = mouseState;
            mouseState = Mouse.GetState();

            if (this.IsActive)
            {
                PreUpdateGame(gameTime);

                if (!bPause)
                {
                    GameTime += gameTime.ElapsedGameTime;

                    // Collisions run before objects move, so they test positions as they were at
                    // the end of the last frame.
                    UpdateCollision(gameTime);

                    LinkedListNode<GameObject> node, next, nodeRemove;

                    // foreach copies the Layer struct, but GameObjects is a reference, so removals
                    // below edit the real list.
                    foreach (Layer layer in Layers)
                    {
                        // Update Game Objects
                        for (node = layer.GameObjects.First; node != null; node = node.Next)
                        {
                            // node.Next is read after Update returns, so objects appended to this
                            // layer during the loop are updated in this same frame.
                            if (node.Value.IsActive())
                            {
                                node.Value.Update(gameTime);
                            }
                        }

                        // Remove GameObjects from layer if now inactive
                        for (nodeRemove = layer.GameObjects.First; nodeRemove != null; nodeRemove = next)
                        {
                            // Remove clears the node's Next link, so the successor must be read
                            // before unlinking.
                            next = nodeRemove.Next;

                            if (!nodeRemove.Value.IsActive())
                            {
                                // Unlinked before PostRemoveFromGame runs; the object's node is
                                // then free to be added to a list again.
                                layer.GameObjects.Remove(nodeRemove);

                                nodeRemove.Value.PostRemoveFromGame();
                            }
                        }
                    }

                    // UpdateGame sees objects already moved and pruned for this frame.
                    UpdateGame(gameTime);
                }
            }
        }

        protected virtual void PreUpdateGame(GameTime gameTime)
        {
        }

        protected virtual void UpdateGame(GameTime gameTime)
        {
        }

        /// <summary>
        /// Each unordered pair within one layer is tested once because node2 starts after node1,
        /// and objects in different layers never collide. Both objects must be active and have a
        /// positive radius, and each must accept the other through CanCollideWith.
        /// </summary>
        protected void UpdateCollision(GameTime gameTime)
        {
            // NOTE: This is currently and O(n^2) collision test between all objects
            //       Will require optimization as the number of game objects increases

            LinkedListNode<GameObject> node1, node2;
            GameObject gameObject1, gameObject2;
            float collisionDistance;

            foreach (Layer layer in Layers)
            {
                for (node1 = layer.GameObjects.First; node1 != null; node1 = node1.Next)
                {
                    gameObject1 = node1.Value;

                    if (gameObject1.IsActive() && gameObject1.CanCollide())
                    {
                        for (node2 = node1.Next; node2 != null; node2 = node2.Next)
                        {
                            gameObject2 = node2.Value;

                            if (gameObject2.IsActive() && gameObject2.CanCollide() &&
                                gameObject1.CanCollideWith(gameObject2) && gameObject2.CanCollideWith(gameObject1))
                            {
                                // Circles overlap when the distance between centres is at most the
                                // sum of the radii, and comparing squares avoids a square root.
                                // Radii 3 and 4 give 7, so a squared distance of exactly 49 still
                                // counts.
                                collisionDistance = gameObject1.collisionRadius + gameObject2.collisionRadius;

                                if (Vector2.DistanceSquared(gameObject1.position, gameObject2.position) <= collisionDistance * collisionDistance)
                                {
                                    // gameObject1 is told first. If either object deactivates in
                                    // that handler, gameObject2 is not notified.
                                    gameObject1.NotifyCollision(gameObject2);

                                    if (gameObject1.IsActive() && gameObject2.IsActive())
                                    {
                                        gameObject2.NotifyCollision(gameObject1);
                                    }

                                    // Once gameObject1 is inactive, its remaining pairs are
                                    // skipped; later outer iterations skip it as gameObject2
                                    // through the IsActive test.
                                    if (!gameObject1.IsActive())
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            graphicsManager.GraphicsDevice.Clear(Color.CornflowerBlue);

            // One Begin/End batch per layer, so a whole layer always draws over the layers before
            // it. layerDepth only orders sprites inside a single layer.
            foreach (Layer layer in Layers)
            {
                // Any call to Draw() or DrawGameState() must occur after a SpriteBatch.Begin() call,
                // and before the corresponding SpriteBatch.End() call. SpriteSortMode.BackToFront
                // specifies that we want the sprites drawn back-to-front in sorted order, this is
                // explicitly required to control layerDepth ordering
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, layer.SamplerState, null, null);

                foreach (GameObject gameObject in layer.GameObjects)
                {
                    gameObject.Draw(gameTime);
                }

                spriteBatch.End();
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Converts world space to screen space by subtracting the camera and then adding half the
        /// viewport, which puts the camera at screen centre. With a 1280x720 viewport and the
        /// camera at (100, 50), an object at (100, 50) draws at (640, 360).
        /// </summary>
        public void DrawObject(Sprite sprite, Vector2 position, float rotation, float scale, float layerDepth)
        {
            position -= cameraPosition;

            // Basic screen-space to view-space conversion
            position += new Vector2(GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Height / 2);

            spriteBatch.Draw(sprite.texture, position, sprite.sourceRect, sprite.color,
                             rotation, sprite.vOrigin,
                             scale, SpriteEffects.None, layerDepth);
        }

        /// <summary>
        /// Same as the float overload, but X and Y are scaled separately.
        /// </summary>
        public void DrawObject(Sprite sprite, Vector2 position, float rotation, Vector2 scale, float layerDepth)
        {
            position -= cameraPosition;

            // Basic screen-space to view-space conversion
            position += new Vector2(GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Height / 2);

            spriteBatch.Draw(sprite.texture, position, sprite.sourceRect, sprite.color,
                             rotation, sprite.vOrigin,
                             scale, SpriteEffects.None, layerDepth);
        }

        /// <summary>
        /// Draws at a raw screen position with no camera offset.
        /// </summary>
        public void DrawObjectScreenSpace(Sprite sprite, Vector2 position, float rotation, float scale, float layerDepth)
        {
            spriteBatch.Draw(sprite.texture, position, sprite.sourceRect, sprite.color,
                             rotation, sprite.vOrigin,
                             scale, SpriteEffects.None, layerDepth);
        }

        public void DrawObjectScreenSpace(Sprite sprite, Vector2 position, float rotation, Vector2 scale, float layerDepth)
        {
            spriteBatch.Draw(sprite.texture, position, sprite.sourceRect, sprite.color,
                             rotation, sprite.vOrigin,
                             scale, SpriteEffects.None, layerDepth);
        }

        /// <summary>
        /// Stretches the sprite's source rectangle to fill destRect, with no camera offset and no
        /// rotation.
        /// </summary>
        public void DrawObjectScreenSpace(Sprite sprite, Rectangle destRect, float layerDepth)
        {
            spriteBatch.Draw(sprite.texture, destRect, sprite.sourceRect, sprite.color,
                             0.0F, sprite.vOrigin, SpriteEffects.None, layerDepth);
        }

        /// <summary>
        /// Stretches the source rectangle over the whole viewport and ignores the camera.
        /// </summary>
        public void DrawBackground(Sprite sprite, float rotation, float layerDepth)
        {
            Rectangle screenRect = new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);

            spriteBatch.Draw(sprite.texture, screenRect, sprite.sourceRect, sprite.color,
                             rotation, sprite.vOrigin, SpriteEffects.None, layerDepth);
        }
    }
}
