/*
 * Rectangular obstacle with the same motion and boundary bounce as BallEntity, drawn as a
 * transparent rectangle. On collision it reverses its velocity instead of randomizing it, then
 * backs out of the overlap. Draw and Update are virtual so subclasses can replace them.
 */
using System;
using System.Runtime.CompilerServices;
using IceSkater.Interfaces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended;
using MonoGame.Extended.Collisions;

namespace IceSkater.GameObjects.Entities;

public class CubeEntity : IEntity {
    private readonly GameControl _game;

    public Vector2 Velocity;

    public CubeEntity(GameControl game, RectangleF rectangleF) {
        _game = game;
        Bounds = rectangleF;

        RandomizeVelocity();
    }

    public virtual void Draw(SpriteBatch spriteBatch) {
        spriteBatch.DrawRectangle((RectangleF) Bounds, Color.Transparent);
    }

    public virtual void Update(GameTime gameTime) {
        Bounds.Position += Velocity * gameTime.GetElapsedSeconds() * 30;

        // At y = 30 with velocity (1, -3), negation gives (-1, 3) and the low-y rule then sets Y
        // to 2, giving (-1, 2).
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
        Velocity.X *= -1;
        Velocity.Y *= -1;

        Bounds.Position -= collisionInfo.PenetrationVector;

        // A zero axis stays zero after negation, so it is replaced with -1.
        if (Velocity.X == 0) Velocity.X = -1;
        if (Velocity.Y == 0) Velocity.Y = -1;
    }

    private void RandomizeVelocity() {
        // Integers from -2 to 3; either axis can start at 0.
        Velocity.X = _game.Random.Next(-2, 4);
        Velocity.Y = _game.Random.Next(-2, 4);
    }

    public IShapeF Bounds { get; }
}
