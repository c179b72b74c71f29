// Stand-in for MLEM.Pathfinding, which the NuGet registry here does not serve: A* on a grid of points.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MLEM.Pathfinding;

public class AStar2 {
    private static readonly Point[] Steps = {new(1, 0), new(-1, 0), new(0, 1), new(0, -1), new(1, 1), new(1, -1), new(-1, 1), new(-1, -1)};

    private readonly Func<Point, Point, float> _costFunction;
    private readonly bool _allowDiagonals;

    // The cost function gives the cost of a step from pos to nextPos; float.PositiveInfinity makes it impassable.
    public AStar2(Func<Point, Point, float> costFunction, bool allowDiagonals) {
        _costFunction = costFunction;
        _allowDiagonals = allowDiagonals;
    }

    // The cheapest path, from the start to the goal with both included; null when the goal can't be reached.
    public Stack<Point> FindPath(Point start, Point goal) {
        var cameFrom = new Dictionary<Point, Point>();
        var costs = new Dictionary<Point, float> {[start] = 0};
        var open = new PriorityQueue<Point, float>();
        open.Enqueue(start, 0);
        // There is no try limit here, unlike MLEM: if every step has a finite cost, an unreachable
        // goal keeps this searching.
        while (open.TryDequeue(out var current, out _)) {
            if (current == goal) {
                var path = new Stack<Point>();
                path.Push(current);
                while (current != start) {
                    current = cameFrom[current];
                    path.Push(current);
                }
                return path;
            }
            foreach (var step in Steps.Take(_allowDiagonals ? 8 : 4)) {
                var next = current + step;
                var cost = costs[current] + _costFunction(current, next);
                if (float.IsPositiveInfinity(cost) || costs.TryGetValue(next, out var known) && known <= cost)
                    continue;
                costs[next] = cost;
                cameFrom[next] = current;
                open.Enqueue(next, cost + Estimate(next, goal));
            }
        }
        return null;
    }

    private float Estimate(Point from, Point to) {
        var x = Math.Abs(to.X - from.X);
        var y = Math.Abs(to.Y - from.Y);
        return _allowDiagonals ? Math.Max(x, y) : x + y;
    }
}
