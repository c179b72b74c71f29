// Stand-in for MonoGame.Extended.Collisions, which the NuGet registry here does not serve:
// every pair of inserted actors is tested for overlap on each Update.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MonoGame.Extended.Collisions;

public interface ICollisionActor {
    IShapeF Bounds { get; }
    void OnCollision(CollisionEventArgs collisionInfo);
}

public class CollisionEventArgs : EventArgs {
    public Vector2 PenetrationVector { get; init; }
}

public class CollisionComponent {
    private readonly List<ICollisionActor> _actors = new();

    // The boundary only sizes the real component's quad tree.
    public CollisionComponent(RectangleF boundary) { }

    public void Insert(ICollisionActor actor) => _actors.Add(actor);

    public void Remove(ICollisionActor actor) => _actors.Remove(actor);

    public void Update(GameTime gameTime) {
        for (var i = 0; i < _actors.Count; i++) {
            for (var j = i + 1; j < _actors.Count; j++) {
                var penetration = Penetration(_actors[i].Bounds, _actors[j].Bounds);
                if (penetration == Vector2.Zero)
                    continue;
                _actors[i].OnCollision(new CollisionEventArgs {PenetrationVector = penetration});
                _actors[j].OnCollision(new CollisionEventArgs {PenetrationVector = -penetration});
            }
        }
    }

    // The vector by which a reaches into b: zero where they don't overlap.
    private static Vector2 Penetration(IShapeF a, IShapeF b) {
        switch (a, b) {
            case (RectangleF first, RectangleF second):
                var x = Math.Min(first.X + first.Width, second.X + second.Width) - Math.Max(first.X, second.X);
                var y = Math.Min(first.Y + first.Height, second.Y + second.Height) - Math.Max(first.Y, second.Y);
                if (x <= 0 || y <= 0)
                    return Vector2.Zero;
                var towards = second.X + second.Width / 2 - first.X - first.Width / 2;
                var downwards = second.Y + second.Height / 2 - first.Y - first.Height / 2;
                return x < y ? new Vector2(towards < 0 ? -x : x, 0) : new Vector2(0, downwards < 0 ? -y : y);
            case (CircleF first, CircleF second):
                return Reach((Vector2) second.Center - first.Center, first.Radius + second.Radius);
            case (CircleF circle, RectangleF rectangle):
                var corner = (Vector2) rectangle.Position;
                var nearest = Vector2.Clamp(circle.Center, corner, corner + new Vector2(rectangle.Width, rectangle.Height));
                return Reach(nearest - circle.Center, circle.Radius);
            case (RectangleF, CircleF):
                return -Penetration(b, a);
            default:
                return Vector2.Zero;
        }
    }

    // How far a shape reaches past a point at offset from its centre, when it reaches that far.
    private static Vector2 Reach(Vector2 offset, float reach) {
        var distance = offset.Length();
        if (distance >= reach)
            return Vector2.Zero;
        return (distance == 0 ? Vector2.UnitX : offset / distance) * (reach - distance);
    }
}
