/*
 * Reveals `text` like a typewriter, one character every charDelay seconds from index `start`.
 * Holding Enter, Space or A makes the reveal four times faster. Draw renders a nine-slice border
 * and the revealed prefix, inset by the border's left and top edges. HasFinished reports when
 * every character is shown. start and text need to be set before AddToGame, because PostAddToGame
 * copies start into the cursor.
 */
using Dynamic2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Stardrive
{
    public class ChatBoxBase : GameObjectBase
    {
        public SpriteFont font;
        public Dynamic2D.Box9 border;
        /// <summary>
        /// Seconds per character: 0.05 shows 20 characters per second, or 80 with the speed-up.
        /// </summary>
        public float charDelay = 0.05f;
    }

    public class ChatBox : GameObject
    {
        public Vector2 size;
        public int start;
        public string text = "";
        private int cursor;
        private float cursorTimer;

        public ChatBox(ChatBoxBase BaseChatBox)
            : base(BaseChatBox)
        {
            
        }

        public override void PostAddToGame()
        {
            base.PostAddToGame();

            ChatBoxBase BaseChatBox = (ChatBoxBase)this.BaseObject;
            cursor = start;
            // The timer starts at a full delay, so the first new character appears after one
            // charDelay.
            cursorTimer = BaseChatBox.charDelay;
        }

        // Implement Update
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            bool bSpeedUp = false;
            if (   game.keyboardState.IsKeyDown(Keys.Enter)
                || game.keyboardState.IsKeyDown(Keys.Space) 
                || game.gamePadState.IsButtonDown(Buttons.A))
            {
                bSpeedUp = true;
            }

            ChatBoxBase BaseChatBox = (ChatBoxBase)this.BaseObject;
            if (cursor < text.Length)
            {
                if (bSpeedUp)
                {
                    // At 60 frames per second the speed-up subtracts about 0.067, more than one
                    // 0.05 delay. The cursor still advances only one character per frame.
                    this.cursorTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds * 4;
                }
                else
                {
                    this.cursorTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
                if (this.cursorTimer <= 0)
                {
                    this.cursor++;
                    // Adding the delay instead of resetting the timer carries any overshoot into
                    // the next character, so the average rate stays steady.
                    this.cursorTimer += BaseChatBox.charDelay;
                }
            }
        }

        // Implement Draw
        public override void Draw(GameTime gameTime)
        {
            ChatBoxBase BaseChatBox = (ChatBoxBase)this.BaseObject;
            BaseChatBox.border.Draw(game, position, this.size, this.layerDepth);
            // Substring needs the cursor to be within 0..text.Length, so `start` must lie in that
            // range.
            game.spriteBatch.DrawString(BaseChatBox.font, text.Substring(0, this.cursor), position + new Vector2(BaseChatBox.border.x1, BaseChatBox.border.y1), Color.White);
        }

        // Has finished?
        public bool HasFinished()
        {
            return this.cursor >= text.Length;
        }
    }
}
