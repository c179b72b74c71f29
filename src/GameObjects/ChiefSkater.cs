/*
 * Holds the player skater's position, speed, radius and velocity values; its Update does nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace IceSkater.GameObjects
{
    class ChiefSkater
    {
        public static Vector2 defaultPosition = new Vector2(340, 360);
        /// <summary>
        /// Vector2 is a struct, so this copies the default; moving the skater never changes
        /// defaultPosition.
        /// </summary>
        public Vector2 position = ChiefSkater.defaultPosition;
        public int speed = 1200;
        public int radius = 30;
        public double VeloX { get; set; }
        public double VeloY { get; set; }


        public void Update(GameTime gameTime)
        {
        }
    }
}
