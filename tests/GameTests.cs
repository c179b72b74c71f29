/*
 * Drives a real GameControl frame by frame on the test's own thread and checks its private state
 * by reading and writing fields by name through reflection. The constructor makes MonoGame treat
 * this thread as its main thread, seeds the game's and the manager's Random fields, and runs one
 * frame. Frames then keeps running the GameThreadContext until the path field is set, so
 * path-finding that finishes on the thread pool is completed before a test reads it. Keys are held
 * by adding them to Keyboard's static _keys list for one frame, and buttons are pressed by calling
 * their OnPressed directly. Tests never run in parallel, because they share that static list and
 * MonoGame's main thread id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using IceSkater;
using IceSkater.GameObjects.Entities;
using IceSkater.Interfaces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MLEM.Ui.Elements;
using MonoGame.Extended;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs a real GameControl, as GameLauncher starts it, frame by frame.
public class GameTests : IDisposable {
    /// <summary>
    /// The colour that Render's pixels are compared with to tell where the chief skater's sprite
    /// was drawn.
    /// </summary>
    private static readonly Color ChiefSkaterColour = new(0xc0, 0x39, 0x2b);
    private readonly GameControl _game;
    private readonly List<Keys> _keys;
    /// <summary>
    /// Set by the Exiting handler and read by the two exit tests.
    /// </summary>
    private bool _exiting;

    public GameTests() {
        // The game's thread is the test's.
        typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetField("_mainThreadId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Environment.CurrentManagedThreadId);
        _game = new GameControl();
        // Seeded, so that no round starts with an obstacle in the chief skater's reach.
        Set(_game, "Random", new Random(5));
        // The manager has a Random field of its own, so it is seeded as well, before the first
        // frame uses either generator.
        Set(Mngr, "Random", new Random(5));
        _game.Exiting += (sender, args) => _exiting = true;
        // Runs one frame, so every test starts from a game that has already gone through one
        // Update and Draw.
        Frames(1);
        // Press adds a key to this list for one frame and Dispose clears it, because the list is
        // static and the next test would otherwise start with keys held.
        _keys = (List<Keys>) typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }

    public void Dispose() {
        _keys.Clear();
        _game.Dispose();
    }

    private static T Get<T>(object target, string name) => (T) Field(target, name).GetValue(target);

    private static void Set(object target, string name, object value) => Field(target, name).SetValue(target, value);

    /// <summary>
    /// Walks up the base types until one declares the name; a name that no type declares ends with
    /// type null and a NullReferenceException.
    /// </summary>
    private static FieldInfo Field(object target, string name) {
        for (var type = target.GetType(); ; type = type.BaseType) {
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (field != null)
                return field;
        }
    }

    private object Mngr => Get<object>(_game, "gameMngr");
    private object Chief => Get<object>(_game, "mySkater");
    /// <summary>
    /// Read again on each use, so it always follows whatever list the manager holds at that moment.
    /// </summary>
    private List<IEntity> Entities => Get<List<IEntity>>(Mngr, "_entities");
    private double TotalTime => Get<double>(Mngr, "totalTime");

    private void Frames(int count) {
        for (var i = 0; i < count; i++) {
            _game.ResetElapsedTime(); // one Update a frame, however long the test took in between
            _game.RunOneFrame();
        }
        // lets the path-finding that Draw starts on the thread pool come to its end, and runs the rest on the game's thread, as the next Update does
        for (var waited = 0; Get<List<Point>>(_game, "path") == null && waited < 2000; waited += 10) {
            // At most 200 waits of 10 ms, about two seconds; when path is already set, for example
            // by an earlier call, no wait happens and no posted work is run.
            Thread.Sleep(10);
            Get<GameThreadContext>(_game, "_gameThread").Run();
        }
    }

    /// <summary>
    /// The key is down for exactly one frame and released before the next frame, so the game sees a
    /// single press.
    /// </summary>
    private void Press(Keys key) {
        _keys.Add(key);
        Frames(1);
        _keys.Remove(key);
    }

    /// <summary>
    /// Finds the single Button among boxBottom's children whose _text matches, then calls its
    /// handler with null instead of clicking, so no frame has to run for the press itself.
    /// </summary>
    private void Click(string button) =>
        Get<List<Element>>(_game.boxBottom, "Children").Cast<Button>().Single(b => Get<string>(b, "_text") == button).OnPressed(null);

    // Parks every obstacle, still, in two columns by the right edge: out of each other's and the chief skater's reach.
    private void Park() {
        for (var i = 0; i < Entities.Count; i++) {
            // Even indices go to x 780 and odd ones to x 850, two to a row, 120 apart: i 0 is at
            // (780, 60), i 3 at (850, 180) and i 11 at (850, 660).
            Entities[i].Bounds.Position = new Point2(i % 2 == 0 ? 780 : 850, 60 + 120 * (i / 2));
            ((dynamic) Entities[i]).Velocity = Vector2.Zero;
        }
    }

    private Color[] Render() {
        // The target is the map's size, so At can index its pixels row by row with MapWidth.
        using var target = new RenderTarget2D(_game.GraphicsDevice, GameControl.MapWidth, GameControl.MapHeight);
        _game.GraphicsDevice.SetRenderTarget(target);
        // Calls Game's protected Draw through reflection with a fresh GameTime, so the frame is
        // drawn into the target instead of the window.
        typeof(Game).GetMethod("Draw", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_game, new object[] {new GameTime()});
        _game.GraphicsDevice.SetRenderTarget(null);
        var pixels = new Color[GameControl.MapWidth * GameControl.MapHeight];
        target.GetData(pixels);
        return pixels;
    }

    /// <summary>
    /// Coordinates are truncated and indexed row-major: (600.7, 500.2) reads pixel 500 * MapWidth +
    /// 600.
    /// </summary>
    private static Color At(Color[] pixels, Vector2 place) => pixels[(int) place.Y * GameControl.MapWidth + (int) place.X];

    [Fact]
    public void StartOpensTheWindowWithTheInfoBoxButtonsAndPrompt() {
        Assert.Equal(new Point(880, 800), _game.GraphicsDevice.Viewport.Bounds.Size);
        Assert.Equal("Time: 0", Get<Paragraph>(_game, "txtTime").Text);
        Assert.Equal("Skaters: 0", Get<Paragraph>(_game, "txtObst").Text);
        Assert.True(Get<Checkbox>(_game, "cBox1").Checked);
        // boxBottom holds four children, all Buttons, which is what Click's cast relies on.
        Assert.Equal(4, Get<List<Element>>(_game.boxBottom, "Children").Count);
        Assert.False(Get<bool>(Mngr, "inGame"));
    }

    [Fact]
    public void EnterStartsARoundWithTwelveSquaresAndCircles() {
        Press(Keys.Enter);
        Assert.True(Get<bool>(Mngr, "inGame"));
        Assert.Equal(12, Entities.Count);
        // The round's entities alternate, squares at even indices and circles at odd ones.
        Assert.All(Entities.Where((entity, i) => i % 2 == 0), entity => Assert.IsType<CubeEntity>(entity));
        Assert.All(Entities.Where((entity, i) => i % 2 == 1), entity => Assert.IsType<BallEntity>(entity));
        // Parked, so no obstacle reaches the chief skater and ends the round during the 30 frames.
        Park();
        Frames(30);
        Assert.True(TotalTime > 0);
        Assert.Equal("Skaters: 12", Get<Paragraph>(_game, "txtObst").Text);
    }

    [Fact]
    public void ObstaclesGlideAndBounceOffEachOther() {
        Press(Keys.Enter);
        var before = Entities.Select(entity => (Vector2) entity.Bounds.Position).ToList();
        Frames(10);
        Assert.All(Entities.Zip(before), moved => Assert.NotEqual(moved.Second, moved.First.Bounds.Position));

        Park();
        var pairs = new[] {(0, 2, 10), (1, 3, 10), (4, 5, 40)}; // two squares, two circles, a square and a circle
        foreach (var (left, right, apart) in pairs) {
            Entities[left].Bounds.Position = new Point2(400, 150 + 100 * left);
            Entities[right].Bounds.Position = new Point2(400 + apart, 150 + 100 * left);
        }
        Frames(1);
        // Each pair must move at least 10 pixels further apart in one frame than where it was
        // placed: the squares placed 10 apart must end more than 20 apart.
        Assert.All(pairs, pair => Assert.True(Entities[pair.Item2].Bounds.Position.X - Entities[pair.Item1].Bounds.Position.X > pair.Item3 + 10));
    }

    [Fact]
    public void ObstaclesTurnBackAtEachEdgeOfTheRink() {
        // Each tuple holds a place near or past one edge, whether the X or the Y component of the
        // velocity is checked, and the speed expected after a single Update there.
        var edges = new[] {(new Point2(50, 400), true, 2), (new Point2(900, 400), true, -2), (new Point2(400, 20), false, 2), (new Point2(400, 780), false, -2)};
        foreach (var (place, across, turn) in edges) {
            // Through dynamic, Update and Velocity are called on the concrete square and circle,
            // one of each at every place.
            foreach (dynamic entity in new IEntity[] {new CubeEntity(_game, new RectangleF(place, new Size2(30, 30))), new BallEntity(_game, new CircleF(place, 25))}) {
                entity.Update(new GameTime());
                Vector2 velocity = entity.Velocity;
                Assert.Equal(turn, across ? velocity.X : velocity.Y);
            }
        }
    }

    [Fact]
    public void ChiefSkaterMovesByItselfAndDriftsLeftAndBack() {
        Press(Keys.Enter);
        Park();
        Set(Mngr, "totalTime", 5.0);
        var start = Get<Vector2>(Chief, "position");
        Frames(30);
        Assert.NotEqual(start, Get<Vector2>(Chief, "position"));
        // From column 19 the chief skater has to have drifted left within 30 frames.
        Assert.True(Get<int>(_game, "iColX") < 19);

        // From column 4 it must drift back right within 40 frames.
        Set(_game, "iColX", 4);
        Frames(40);
        Assert.True(Get<int>(_game, "iColX") > 4);
    }

    [Fact]
    public void ThePathGoesAroundObstaclesFromCellToCell() {
        var world = new bool[20, 20];
        for (var x = 0; x < 20; x++)
            for (var y = 0; y < 20; y++)
                world[x, y] = x != 5 || y == 9;
        Set(_game, "world", world);
        // 38 pixels a cell, so (76, 76) is cell (2, 2), the path's first point.
        Set(Chief, "position", new Vector2(2 * 38, 2 * 38));
        Set(_game, "endPosAI", new Vector2(8, 2));
        typeof(GameControl).GetMethod("InitPathFinding", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_game, null);
        // Frames(0) runs no frame; it only waits for the path and runs the work posted after the
        // await.
        Frames(0);
        var path = Get<List<Point>>(_game, "path");
        Assert.Equal(new Point(2, 2), path[0]);
        Assert.Equal(new Point(8, 2), path[^1]);
        Assert.Contains(new Point(5, 9), path);
        // 21 points are 20 single steps: 3 across and 7 down to the gap, then 3 across and 7 up to
        // (8, 2).
        Assert.Equal(21, path.Count);
        Assert.Equal(new Vector2(8 * 38, 2 * 38), Get<Vector2>(Chief, "position"));

        // In a round, with no way to the end place, a new one is found in reach, and the chief skater goes there.
        Press(Keys.Enter);
        Park();
        Entities[0].Bounds.Position = new Point2(400, 400);
        // An all-false world, so no cell can be reached from the chief skater's cell.
        Set(_game, "world", new bool[20, 20]);
        Set(Chief, "position", new Vector2(2 * 38, 2 * 38));
        Set(_game, "endPosAI", new Vector2(8, 2));
        typeof(GameControl).GetMethod("InitPathFinding", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_game, null);
        Frames(0);
        Assert.Equal(new Vector2(3, 3), Get<Vector2>(_game, "endPosAI"));
        Assert.Equal(new Vector2(3 * 38, 3 * 38), Get<Vector2>(Chief, "position"));
    }

    [Fact]
    public void AnObstacleInReachEndsTheRoundAndEnterStartsAFreshOne() {
        Press(Keys.Enter);
        Park();
        Set(Mngr, "totalTime", 5.0);
        Entities[1].Bounds.Position = new Point2(300, 300);
        // Placed 61 pixels below the circle, the chief skater is out of reach; at 59 pixels, in
        // the next step, the round ends.
        Set(Chief, "position", new Vector2(300, 361));
        Frames(1);
        Assert.True(Get<bool>(Mngr, "inGame"));

        Set(Chief, "position", new Vector2(300, 359));
        Frames(1);
        Assert.False(Get<bool>(Mngr, "inGame"));
        Assert.True(Get<bool>(_game, "crash"));
        Assert.Equal(new Vector2(340, 360), Get<Vector2>(Chief, "position"));

        var old = Entities.ToList();
        Press(Keys.Enter);
        Assert.True(Get<bool>(Mngr, "inGame"));
        // The fresh round holds none of the old round's entity objects.
        Assert.Empty(old.Intersect(Entities));
    }

    [Theory]
    [InlineData("Stop")]
    [InlineData("crash")]
    public void ANewRoundLeavesNoObstacleOfTheOldOneToBounceOff(string end) {
        Press(Keys.Enter);
        var old = Entities[0];
        if (end == "Stop")
            Click("Stop");
        else
            Set(Chief, "position", (Vector2) old.Bounds.Position);
        Frames(1);
        Press(Keys.Enter);
        // The old obstacle is put on top of a new one; since the collision update leaves it where
        // it was, no collision can have reached it.
        old.Bounds.Position = Entities[0].Bounds.Position;
        _game._collisionComponent.Update(new GameTime());
        Assert.Equal((Vector2) Entities[0].Bounds.Position, old.Bounds.Position);
    }

    [Fact]
    public void TweeningEasesTheSpriteAfterItsPlaceAndUncheckedDrawsItThere() {
        Set(Mngr, "totalTime", 5.0);
        var place = new Vector2(600, 500);
        Set(Chief, "position", place);
        var from = _game.Linear;
        Frames(5);
        // After 5 frames the eased position has moved more than 100 pixels from where it started
        // on each axis, yet is still more than 100 short of the chief skater's place.
        Assert.InRange(_game.Linear.X, from.X + 100, place.X - 100);
        Assert.InRange(_game.Linear.Y, from.Y + 100, place.Y - 100);
        var pixels = Render();
        Assert.Equal(ChiefSkaterColour, At(pixels, _game.Linear));
        // Checked, the sprite is drawn at the eased position and not at the real one.
        Assert.NotEqual(ChiefSkaterColour, At(pixels, place));

        Get<Checkbox>(_game, "cBox1").Checked = false;
        // Unchecked, it is drawn at the real position.
        Assert.Equal(ChiefSkaterColour, At(Render(), place));
    }

    [Fact]
    public void PauseFreezesTheRoundAndGoOnResumesIt() {
        Press(Keys.Enter);
        Park();
        ((dynamic) Entities[0]).Velocity = new Vector2(0, 2);
        Click("Pause");
        Frames(1);
        var time = TotalTime;
        var place = (Vector2) Entities[0].Bounds.Position;
        Frames(10);
        Assert.Equal(time, TotalTime);
        // While paused, neither the round's time nor the obstacle's place changes over 10 frames.
        Assert.Equal(place, Entities[0].Bounds.Position);

        Click("Go on");
        Frames(10);
        Assert.True(TotalTime > time);
        Assert.True(Entities[0].Bounds.Position.Y > place.Y);
    }

    [Fact]
    public void StopEndsTheRound() {
        Press(Keys.Enter);
        Click("Stop");
        Assert.False(Get<bool>(Mngr, "inGame"));
        Assert.Empty(Entities);
        // Stopping puts the chief skater back at its starting place and empties the entities.
        Assert.Equal(new Vector2(40, 30), Get<Vector2>(Chief, "position"));
    }

    [Fact]
    public void ExitButtonClosesTheGame() {
        Click("Exit");
        // The Exit button's press raises Exiting only once a frame has run.
        Frames(1);
        Assert.True(_exiting);
    }

    [Fact]
    public void EscapeClosesTheGame() {
        Press(Keys.Escape);
        // Escape raises Exiting within the very frame in which it is pressed.
        Assert.True(_exiting);
    }
}
