/*
 * Describes drawable image regions and the helpers that draw them. Sprite is a value type holding
 * a texture, source rectangle, origin and tint. Animation slices one texture into a grid of such
 * sprites. AnimationInstance is the per-object playback cursor: Update advances it by elapsed
 * time, and Draw renders it through Game.DrawObject. Box9 redraws one texture as nine screen-space
 * pieces, so a panel can be stretched without distorting its corners.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Dynamic2D
{
    public struct Sprite
    {
        public Texture2D texture;
        public Rectangle sourceRect;
        public Vector2 vOrigin;
        public Color color;

        /// <summary>
        /// Field-by-field copy; plain struct assignment gives the same result.
        /// </summary>
        public Sprite(Sprite _copy)
        {
            texture = _copy.texture;
            sourceRect = _copy.sourceRect;
            vOrigin = _copy.vOrigin;
            color = _copy.color;
        }

        /// <summary>
        /// Uses the whole texture with a centred origin, because it chains through the
        /// rectangle-and-colour overload.
        /// </summary>
        public Sprite(Texture2D _texture)
            : this(_texture, _texture.Bounds, Color.White)
        {
        }

        public Sprite(Texture2D _texture, Color _color)
            : this(_texture, _texture.Bounds, _color)
        {
        }

        /// <summary>
        /// Whole texture with an explicit origin; Box9 passes Vector2.Zero here to pin the top-left
        /// corner.
        /// </summary>
        public Sprite(Texture2D _texture, Vector2 _vOrigin)
            : this(_texture, _texture.Bounds, _vOrigin, Color.White)
        {
        }

        public Sprite(Texture2D _texture, Vector2 _vOrigin, Color _color)
            : this(_texture, _texture.Bounds, _vOrigin, _color)
        {
        }

        public Sprite(Texture2D _texture, Rectangle _sourceRect)
            : this(_texture, _sourceRect, Color.White)
        {
        }

        /// <summary>
        /// The default origin is the centre of the source rectangle, for example (32, 16) for a
        /// 64x32 rectangle, so rotation pivots about the middle.
        /// </summary>
        public Sprite(Texture2D _texture, Rectangle _sourceRect, Color _color)
            : this(_texture, _sourceRect, new Vector2(_sourceRect.Width/2.0F, _sourceRect.Height/2.0F), _color)
        {
        }

        public Sprite(Texture2D _texture, Rectangle _sourceRect, Vector2 _vOrigin)
            : this(_texture, _sourceRect, _vOrigin, Color.White)
        {
        }

        public Sprite(Texture2D _texture, Rectangle _sourceRect, Vector2 _vOrigin, Color _color)
        {
            texture = _texture;
            sourceRect = _sourceRect;
            vOrigin = _vOrigin;
            color = _color;
        }
    }

    public class Animation
    {
        public Sprite[] Sprites;
        public float fps;
        public bool bRepeat;

        /// <summary>
        /// Cuts the texture into tilesX by tilesY equal tiles, stored row by row. A 256x128 texture
        /// with 4x2 tiles gives 64x64 frames, and frame 5 is row 1, column 1, at (64, 64). Integer
        /// division drops leftover edge pixels, and each frame gets a centred origin.
        /// </summary>
        public Animation(Texture2D _texture, int tilesX, int tilesY, float _fps, bool _bRepeat=false)
        {
            int tileWidth = _texture.Width / tilesX;
            int tileHeight = _texture.Height / tilesY;

            Sprites = new Sprite[tilesX * tilesY];

            for (int tY = 0; tY < tilesY; tY++)
            {
                for (int tX = 0; tX < tilesX; tX++)
                {
                    Sprites[ tY * tilesX + tX ] = new Sprite(_texture, new Rectangle(tX * tileWidth, tY * tileHeight, tileWidth, tileHeight));
                }
            }

            fps = _fps;
            bRepeat = _bRepeat;
        }
    }

    /// <summary>
    /// A struct, so it must be updated through a field or variable rather than a copy for Frame to
    /// advance.
    /// </summary>
    public struct AnimationInstance
    {
        public Animation Animation;
        /// <summary>
        /// Multiplies elapsed time, so 2 plays twice as fast.
        /// </summary>
        public float PlaySpeed;
        public int Frame;
        public float Remainder;

        public AnimationInstance(Animation _Animation)
            : this(_Animation, 1.0F)
        {
        }

        public AnimationInstance(Animation _Animation, float _PlaySpeed)
        {
            Animation = _Animation;
            PlaySpeed = _PlaySpeed;

            Frame = 0;
            Remainder = 0.0F;
        }

        /// <summary>
        /// Remainder holds scaled seconds not yet turned into frames. At 10 fps, speed 1 and 0.25 s
        /// elapsed, Remainder becomes 0.25, Frame advances by 2, and Remainder drops to 0.05. A
        /// repeating animation wraps Frame modulo the frame count; otherwise Frame keeps counting
        /// past the last index.
        /// </summary>
        public void Update(TimeSpan timeSpan)
        {
            Remainder += (float)timeSpan.TotalSeconds * PlaySpeed;
            Frame += (int)(Remainder * Animation.fps);

            if (Animation.bRepeat)
            {
                Frame %= Animation.Sprites.Length;
            }

            // Remainder is always less than the animation frame speed
            Remainder %= 1.0F / Animation.fps;
        }

        public void Draw(Game game, Vector2 position, float rotation, float scale, float layerDepth)
        {
            game.DrawObject(Animation.Sprites[Frame], position, rotation, scale, layerDepth);
        }

        /// <summary>
        /// True once a non-repeating animation has advanced past its last frame; a repeating one
        /// wraps Frame and so never reports true.
        /// </summary>
        public bool HasEnded()
        {
            return Frame >= Animation.Sprites.Length;
        }
    }

    /// <summary>
    /// Nine-slice drawing: the corners keep their native size, the edge pieces stretch along one
    /// axis and the centre stretches along both, so a panel of any size keeps its borders
    /// undistorted.
    /// </summary>
    public class Box9
    {
        // Texture is set up as 9 segments
        // x and y axes divided into three segments
        //
        // each axis is defined by two breakpoints:
        //      breakpoint1 = terminus of left-most
        //      breakpoint2 = origin of right-most
        // which results in 0 ... x1 ... x2 ... x3

        public Sprite boxSprite;

        /// <summary>
        /// x1 and x2 are the vertical cut lines in texture pixels and x3 is the texture width; the
        /// y values do the same for rows.
        /// </summary>
        public int x1, x2, x3;
        public int y1, y2, y3;

        public Box9(Texture2D _texture, int _x1, int _x2, int _y1, int _y2)
        {
            boxSprite = new Sprite(_texture, Vector2.Zero);

            x1 = _x1;
            x2 = _x2;
            x3 = _texture.Width;

            y1 = _y1;
            y2 = _y2;
            y3 = _texture.Height;
        }

        /// <summary>
        /// position and size are in screen pixels with no camera offset. For a 48x48 texture cut at
        /// 16 and 32 on both axes and a size of (200, 100), the top middle piece is 168 wide, the
        /// centre is 168x68, and the right column starts at position.X + 184. A size smaller than
        /// the two corners combined gives negative middle widths.
        /// </summary>
        public void Draw(Game game, Vector2 position, Vector2 size, float layerDepth)
        {
            // 00 - Top Left (no resize)
            boxSprite.sourceRect = new Rectangle(0, 0, x1, y1);
            game.DrawObjectScreenSpace(boxSprite, new Rectangle((int)position.X, (int)position.Y, x1, y1), layerDepth);

            // 10 - Top Middle
            boxSprite.sourceRect = new Rectangle(x1, 0, x2 - x1, y1);
            game.DrawObjectScreenSpace(boxSprite, new Rectangle((int)position.X + x1, (int)position.Y, (int)size.X - x1 - (x3 - x2), y1), layerDepth);

            // 20 - Top Right  (no resize)
            boxSprite.sourceRect = new Rectangle(x2, 0, x3 - x2, y1);
            // The right column is anchored to the far edge, at position plus size minus the right
            // slice width.
            game.DrawObjectScreenSpace(boxSprite, new Rectangle((int)position.X + (int)size.X - (x3 - x2), (int)position.Y, x3 - x2, y1), layerDepth);



            // 01 - Middle Left
            boxSprite.sourceRect = new Rectangle(0, y1, x1, y2 - y1);
            game.DrawObjectScreenSpace(boxSprite, new Rectangle((int)position.X, (int)position.Y + y1, x1, (int)size.Y - y1 - (y3 - y2)), layerDepth);

            // 11 - Middle
            boxSprite.sourceRect = new Rectangle(x1, y1, x2 - x1, y2 - y1);
            game.DrawObjectScreenSpace(boxSprite, new Rectangle((int)position.X + x1, (int)position.Y + y1, (int)size.X - x1 - (x3 - x2), (int)size.Y - y1 - (y3 - y2)), layerDepth);

            // 21 - Middle Right
            boxSprite.sourceRect = new Rectangle(x2, y1, x3 - x2, y2 - y1);
            game.DrawObjectScreenSpace(boxSprite, new Rectangle((int)position.X + (int)size.X - (x3 - x2), (int)position.Y + y1, x3 - x2, (int)size.Y - y1 - (y3 - y2)), layerDepth);
            
            
            // 02 - Bottom Left  (no resize)
            boxSprite.sourceRect = new Rectangle(0, y2, x1, y3 - y2);
            game.DrawObjectScreenSpace(boxSprite, new Rectangle((int)position.X, (int)position.Y + (int)size.Y - (y3 - y2), x1, y3 - y2), layerDepth);

            // 12 - Bottom Middle
            boxSprite.sourceRect = new Rectangle(x1, y2, x2 - x1, y3 - y2);
            game.DrawObjectScreenSpace(boxSprite, new Rectangle((int)position.X + x1, (int)position.Y + (int)size.Y - (y3 - y2), (int)size.X - x1 - (x3 - x2), y3 - y2), layerDepth);

            // 22 - Bottom Right  (no resize)
            boxSprite.sourceRect = new Rectangle(x2, y2, x3 - x2, y3 - y2);
            game.DrawObjectScreenSpace(boxSprite, new Rectangle((int)position.X + (int)size.X - (x3 - x2), (int)position.Y + (int)size.Y - (y3 - y2), x3 - x2, y3 - y2), layerDepth);
        }
    }
}
