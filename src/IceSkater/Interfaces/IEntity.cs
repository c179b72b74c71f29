/*
 * Contract for game objects that take part in MonoGame.Extended collision checks and are updated
 * and drawn each frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using MonoGame.Extended;
using MonoGame.Extended.Collisions;

namespace IceSkater.Interfaces
{
    public interface IEntity : ICollisionActor
    {
        public void Update(GameTime gameTime);
        public void Draw(SpriteBatch spriteBatch);
    }
}
