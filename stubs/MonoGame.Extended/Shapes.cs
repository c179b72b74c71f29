// Stand-in for MonoGame.Extended, which the NuGet registry here does not serve:
// the shapes, their outlines and the GameTime helper that src/ calls.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;

namespace MonoGame.Extended;

public struct Point2 {
    public float X, Y;

    public Point2(float x, float y) {
        X = x;
        Y = y;
    }

    public static Point2 operator +(Point2 point, Vector2 vector) => new(point.X + vector.X, point.Y + vector.Y);
    public static Point2 operator -(Point2 point, Vector2 vector) => new(point.X - vector.X, point.Y - vector.Y);
    public static implicit operator Vector2(Point2 point) => new(point.X, point.Y);
}

public struct Size2 {
    public float Width, Height;

    public Size2(float width, float height) {
        Width = width;
        Height = height;
    }
}

public interface IShapeF {
    Point2 Position { get; set; }
}

// Its Position is the top-left corner.
public struct RectangleF : IShapeF {
    public float X, Y, Width, Height;

    public RectangleF(float x, float y, float width, float height) {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    public RectangleF(Point2 position, Size2 size) : this(position.X, position.Y, size.Width, size.Height) { }

    public Point2 Position {
        get => new(X, Y);
        set {
            X = value.X;
            Y = value.Y;
        }
    }
}

// Its Position is the centre.
public struct CircleF : IShapeF {
    public Point2 Center;
    public float Radius;

    public CircleF(Point2 center, float radius) {
        Center = center;
        Radius = radius;
    }

    public Point2 Position {
        get => Center;
        set => Center = value;
    }
}

public static class ShapeExtensions {
    public static void DrawRectangle(this SpriteBatch spriteBatch, RectangleF rectangle, Color color, float thickness = 1) {
        var right = rectangle.X + rectangle.Width;
        var bottom = rectangle.Y + rectangle.Height;
        DrawPolygon(spriteBatch, new Vector2[] {new(rectangle.X, rectangle.Y), new(right, rectangle.Y), new(right, bottom), new(rectangle.X, bottom)}, color, thickness);
    }

    public static void DrawCircle(this SpriteBatch spriteBatch, CircleF circle, int sides, Color color) {
        var corners = new Vector2[sides];
        for (var i = 0; i < sides; i++)
            corners[i] = circle.Center + circle.Radius * new Vector2(MathF.Cos(MathF.Tau * i / sides), MathF.Sin(MathF.Tau * i / sides));
        DrawPolygon(spriteBatch, corners, color, 1);
    }

    // Each edge is the blank texture stretched to the edge's length and turned along it.
    private static void DrawPolygon(SpriteBatch spriteBatch, Vector2[] corners, Color color, float thickness) {
        var blank = spriteBatch.GetBlankTexture();
        for (var i = 0; i < corners.Length; i++) {
            var edge = corners[(i + 1) % corners.Length] - corners[i];
            spriteBatch.Draw(blank, corners[i], null, color, MathF.Atan2(edge.Y, edge.X), Vector2.Zero, new Vector2(edge.Length(), thickness), SpriteEffects.None, 0);
        }
    }
}

public static class GameTimeExtensions {
    public static float GetElapsedSeconds(this GameTime gameTime) => (float) gameTime.ElapsedGameTime.TotalSeconds;
}
