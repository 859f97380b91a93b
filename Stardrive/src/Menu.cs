/*
 * A vertical menu driven by MenuBase data. Update moves Selection up or down on a fresh key, D-pad
 * or thumbstick press, staying within the item list. A fresh Enter, Space, A or Start press passes
 * the selected string to StardriveGame.HandleMenuItem. Draw lays the items out 100 units apart
 * from `position` and marks the selected one with a sprite, or with a fallback string when the
 * sprite has no texture. Edge detection relies on the game's current and previous input states.
 */
using System;
using Dynamic2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Stardrive
{
    public class Menu : GameObject
    {
        /// <summary>
        /// Index into menuItems, reset to 0 each time the menu is added to the game.
        /// </summary>
        private int Selection;

        public Menu(MenuBase BaseMenu)
            : base(BaseMenu)
        {

        }

        public override void PostAddToGame()
        {
            this.Selection = 0;
            base.PostAddToGame();
        }

        // Implement Update
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            MenuBase BaseMenu = (MenuBase)this.BaseObject;

            // Selection 
            if (Selection > 0)
            {
                // Comparing each input with the previous frame moves one step per press, not per
                // frame held. The thumbstick counts only when Y crosses from zero or below to
                // above zero.
                if ((game.keyboardState.IsKeyDown(Keys.Up) && !game.prevKeyboardState.IsKeyDown(Keys.Up)) ||
                    (game.gamePadState.IsButtonDown(Buttons.DPadUp) && !game.prevGamePadState.IsButtonDown(Buttons.DPadUp)) ||
                    (game.gamePadState.ThumbSticks.Left.Y > 0f && game.prevGamePadState.ThumbSticks.Left.Y <= 0f))
                {
                    this.Selection--;
                }
            }

            // With three items, Down is accepted until Selection reaches 2.
            if (Selection < BaseMenu.menuItems.Length - 1)
            {
                if ((game.keyboardState.IsKeyDown(Keys.Down) && !game.prevKeyboardState.IsKeyDown(Keys.Down)) ||
                    (game.gamePadState.IsButtonDown(Buttons.DPadDown) && !game.prevGamePadState.IsButtonDown(Buttons.DPadDown)) ||
                    (game.gamePadState.ThumbSticks.Left.Y < 0f && game.prevGamePadState.ThumbSticks.Left.Y >= 0f))
                {
                    this.Selection++;
                }
            }

            // Select
            if ((game.keyboardState.IsKeyDown(Keys.Enter) && !game.prevKeyboardState.IsKeyDown(Keys.Enter)) ||
                (game.keyboardState.IsKeyDown(Keys.Space) && !game.prevKeyboardState.IsKeyDown(Keys.Space)) ||
                (game.gamePadState.IsButtonDown(Buttons.A) && !game.prevGamePadState.IsButtonDown(Buttons.A)) ||
                (game.gamePadState.IsButtonDown(Buttons.Start) && !game.prevGamePadState.IsButtonDown(Buttons.Start)))
            {
                ((StardriveGame)game).HandleMenuItem(BaseMenu.menuItems[Selection]);
            }
        }

        // Implement Draw
        public override void Draw(GameTime gameTime)
        {
            MenuBase BaseMenu = (MenuBase)this.BaseObject;

            // This spacing is also used to place the selector, so items and selector stay aligned.
            Vector2 delta = new Vector2(0, 100);
            Vector2 pos = position;

            // Menu Items
            foreach (String s in BaseMenu.menuItems)
            {
                game.spriteBatch.DrawString(BaseMenu.font, s, pos, Color.White);

                pos += delta;
            }

            // Menu Selector
            Vector2 MenuSelectorPosition = position + delta * Selection;
            // The offset shifts the selector horizontally only.
            MenuSelectorPosition.X += BaseMenu.MenuSelectorOffset;
            if (BaseMenu.MenuSelector.texture != null)
            {
                // Lowers the sprite by half the selected item's text height, to the text's
                // vertical middle. The fallback string stays at the item's top, like the items
                // themselves.
                MenuSelectorPosition.Y += BaseMenu.font.MeasureString(BaseMenu.menuItems[Selection]).Y / 2.0f;
                game.DrawObjectScreenSpace(BaseMenu.MenuSelector, MenuSelectorPosition, rotation, scale, layerDepth);
            }
            else
            {
                game.spriteBatch.DrawString(BaseMenu.font, BaseMenu.MenuSelectorString, MenuSelectorPosition, Color.White);
            }
        }
    }
}
