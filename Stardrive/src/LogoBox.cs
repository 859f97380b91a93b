/*
 * Shows a line of text inside a border drawn by a Box9. Its size is measured from the text and the
 * border values once, in PostAddToGame, so changing text later does not resize the box. Drawing
 * treats position as the box centre.
 */
using Dynamic2D;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Stardrive
{
    public class LogoBoxBase : GameObjectBase
    {
        public SpriteFont font;
        public Box9 border;
    }

    /// <summary>
    /// A box with a border that displays a line of text centred on its position.
    /// </summary>
    public class LogoBox : GameObject
    {
        public Vector2 size;

        public string text = "";

        public LogoBox(LogoBoxBase BaseLogoBox) : base(BaseLogoBox)
        {
        }

        public override void PostAddToGame()
        {
            base.PostAddToGame();

            LogoBoxBase BaseLogoBox = (LogoBoxBase)BaseObject;

            // Text 100x20 with x1=8, x2=24, x3=32 and the same y values gives 100+8+32-24 = 116 by
            // 20+16 = 36.
            size = BaseLogoBox.font.MeasureString(text) + 
                        new Vector2(BaseLogoBox.border.x1 + BaseLogoBox.border.x3 - BaseLogoBox.border.x2, 
                            BaseLogoBox.border.y1 + BaseLogoBox.border.y3 - BaseLogoBox.border.y2);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            LogoBoxBase BaseLogoBox = (LogoBoxBase)BaseObject;

            // Position is the centre, so the top-left corner is position minus half the size.
            BaseLogoBox.border.Draw(game, position - size / 2, size, layerDepth);

            // The text starts x1, y1 in from the box's top-left corner.
            game.spriteBatch.DrawString(BaseLogoBox.font, text, position - size/2 + new Vector2(BaseLogoBox.border.x1, BaseLogoBox.border.y1), Color.White);
        }
    }
}
