/*
 * Entity that enters at the left edge at a random height and moves right at speed pixels per
 * second. It keeps a 30 by 30 rectangle Bounds in step with position and ignores collisions.
 */
using System;
using IceSkater.Interfaces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended;
using MonoGame.Extended.Collisions;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace IceSkater.GameObjects;

class Skater : IEntity {
    public int speed;
    public Vector2 position = new Vector2(600, 300);

    public int radius = 30;
    public Skater(int newSpeed)
    {
        speed = newSpeed;
        // A new Random per instance; the field's initial (600, 300) is overwritten here with x =
        // -50 and y from 0 to 720.
        var rand = new Random();
        position = new Vector2(-50, rand.Next(0, 721));
        Bounds = new RectangleF(position.X, position.Y, radius, radius);
    }

    public void Draw(SpriteBatch spriteBatch) {
        spriteBatch.DrawRectangle((RectangleF) Bounds, Color.AliceBlue, 3);
    }

    public void Update(GameTime gameTime) {
        var elapsed = (float) gameTime.ElapsedGameTime.TotalSeconds;

        position.X += speed * elapsed;
        // Bounds follows position every frame, with the position as the rectangle's top-left
        // corner.
        Bounds.Position = new Point2(position.X, position.Y);
    }

    public IShapeF Bounds { get; }
    public void OnCollision(CollisionEventArgs collisionInfo) {
    }
}
