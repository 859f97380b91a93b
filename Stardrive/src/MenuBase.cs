/*
 * Data a Menu reads: font, item strings, and selector sprite, text and offset.
 */
using Dynamic2D;
using Microsoft.Xna.Framework.Graphics;

namespace Stardrive
{
    // Menu Base
    public class MenuBase : GameObjectBase
    {
        // Menu Items
        public SpriteFont font;
        public string[] menuItems;

        // Menu Selectors
        public Sprite MenuSelector;
        /// <summary>
        /// Drawn only when MenuSelector has no texture.
        /// </summary>
        public string MenuSelectorString;
        public float MenuSelectorOffset;
    }
}
