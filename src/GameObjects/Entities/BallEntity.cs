/*
 * Circular obstacle that moves each Update by Velocity times elapsed seconds times 30 and is
 * turned back inside x 100 to 860, y 40 to 760. A collision picks a new random velocity and pushes
 * it out of the overlap.
 */
using IceSkater.Interfaces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended;
using MonoGame.Extended.Collisions;

namespace IceSkater.GameObjects.Entities;

public class BallEntity : IEntity {
    private readonly GameControl _game;
    public Vector2 Velocity;

    public BallEntity(GameControl game, CircleF circleF) {
        _game = game;
        Bounds = circleF;

        RandomizeVelocity();
    }

    public void Draw(SpriteBatch spriteBatch) {
        spriteBatch.DrawCircle((CircleF) Bounds, 8, Color.Transparent);
    }

    public void Update(GameTime gameTime) {
        Bounds.Position += Velocity * gameTime.GetElapsedSeconds() * 30;

        // Outside the box, the velocity is negated and then the out-of-range axis is forced to 2
        // pointing inward: at x = 870 with (3, 1), it becomes (-2, -1).
        if (Bounds.Position.X < 100 || Bounds.Position.X > 860 || Bounds.Position.Y < 40 || Bounds.Position.Y > 760) {
            Velocity.X *= -1;
            Velocity.Y *= -1;

            if (Bounds.Position.X < 100) Velocity.X = 2;
            if (Bounds.Position.Y < 40) Velocity.Y = 2;
            if (Bounds.Position.X > 860) Velocity.X = -2;
            if (Bounds.Position.Y > 760) Velocity.Y = -2;
        }
    }

    public void OnCollision(CollisionEventArgs collisionInfo) {
        RandomizeVelocity();

        Bounds.Position -= collisionInfo.PenetrationVector;

        // The new random velocity can be 0 on an axis, so zero axes are set to -1 and the ball
        // keeps moving.
        if (Velocity.X == 0) Velocity.X = -1;
        if (Velocity.Y == 0) Velocity.Y = -1;
    }

    private void RandomizeVelocity() {
        // Random.Next(-2, 4) gives integers from -2 to 3.
        Velocity.X = _game.Random.Next(-2, 4);
        Velocity.Y = _game.Random.Next(-2, 4);
    }

    public IShapeF Bounds { get; }
}
