/*
 * Finds four-way paths on a grid of square tiles with A*. World positions map to cells, and
 * blocked cells and the grid bounds limit movement. A route comes back as the world-space centers
 * of its cells, from start to target. Configure clears blocked cells, so cells must be blocked
 * after calling it.
 */
using System;
using System.Collections.Generic;

namespace Engine;

public sealed class Path
{
    public IReadOnlyList<Vector2> Points { get; init; } = Array.Empty<Vector2>();
    /// <summary>
    /// An empty point list is the only failure signal. A start and target in the same cell give a
    /// one-point path.
    /// </summary>
    public bool Found => Points.Count > 0;
}

/// <summary>
/// Grid path finder.
/// </summary>
public static class Pathfinding
{
    private static readonly HashSet<(int X, int Y)> Blocked = new();
    private static int _tileSize = 64;
    private static int _width;
    private static int _height;

    public static int RequestsThisFrame { get; private set; }

    public static void Configure(int tileSize, int width, int height)
    {
        _tileSize = Math.Max(1, tileSize);
        _width = Math.Max(1, width);
        _height = Math.Max(1, height);
        Blocked.Clear();
    }

    public static void SetBlocked(int x, int y, bool blocked = true)
    {
        if (blocked)
        {
            Blocked.Add((x, y));
        }
        else
        {
            Blocked.Remove((x, y));
        }
    }

    public static Path FindPath(Vector2 startPosition, Vector2 targetPosition)
    {
        RequestsThisFrame++;
        var start = WorldToCell(startPosition);
        var target = WorldToCell(targetPosition);
        // A start or target outside the grid, or a blocked target cell, returns an empty path
        // without searching.
        if (!InBounds(start) || !InBounds(target) || Blocked.Contains(target))
        {
            return new Path();
        }
        var open = new PriorityQueue<(int X, int Y), float>();
        var cameFrom = new Dictionary<(int X, int Y), (int X, int Y)>();
        var gScore = new Dictionary<(int X, int Y), float> { [start] = 0f };
        open.Enqueue(start, 0f);
        while (open.Count > 0)
        {
            var current = open.Dequeue();
            if (current.X == target.X && current.Y == target.Y)
            {
                return Reconstruct(cameFrom, current);
            }
            foreach (var next in Neighbors(current))
            {
                // Every step costs 1, and the Manhattan heuristic never overestimates that cost.
                // So the first time the target is dequeued, its route is a shortest one.
                float tentative = gScore[current] + 1f;
                // A neighbor already reached at equal or lower cost is skipped. Otherwise it gets
                // a new queue entry, and any older entry for that cell stays in the queue.
                if (gScore.TryGetValue(next, out var known) && tentative >= known)
                {
                    continue;
                }
                gScore[next] = tentative;
                cameFrom[next] = current;
                open.Enqueue(next, tentative + Heuristic(next, target));
            }
        }
        return new Path();
    }

    internal static void Reset()
    {
        Blocked.Clear();
        _tileSize = 64;
        _width = 0;
        _height = 0;
        RequestsThisFrame = 0;
    }

    private static IEnumerable<(int X, int Y)> Neighbors((int X, int Y) cell)
    {
        var dirs = new[] { (1, 0), (-1, 0), (0, 1), (0, -1) };
        foreach (var (dx, dy) in dirs)
        {
            var next = (cell.X + dx, cell.Y + dy);
            if (InBounds(next) && !Blocked.Contains(next))
            {
                yield return next;
            }
        }
    }

    /// <summary>
    /// A width or height of zero or less puts no upper limit on that axis. This happens only before
    /// Configure or after Reset, because Configure raises both to at least 1.
    /// </summary>
    private static bool InBounds((int X, int Y) cell) =>
        cell.X >= 0 && cell.Y >= 0 && (_width <= 0 || cell.X < _width) && (_height <= 0 || cell.Y < _height);

    private static float Heuristic((int X, int Y) a, (int X, int Y) b) => MathF.Abs(a.X - b.X) + MathF.Abs(a.Y - b.Y);

    /// <summary>
    /// Flooring maps negative coordinates to negative cells. With 64-pixel tiles, x = -10 gives
    /// cell -1 and x = 130 gives cell 2.
    /// </summary>
    private static (int X, int Y) WorldToCell(Vector2 position) =>
        ((int)MathF.Floor(position.X / _tileSize), (int)MathF.Floor(position.Y / _tileSize));

    private static Vector2 CellCenter((int X, int Y) cell) =>
        new(cell.X * _tileSize + _tileSize * .5f, cell.Y * _tileSize + _tileSize * .5f);

    private static Path Reconstruct(Dictionary<(int X, int Y), (int X, int Y)> cameFrom, (int X, int Y) current)
    {
        var points = new List<Vector2> { CellCenter(current) };
        // The start cell never gets a cameFrom entry, because its cost of 0 cannot be beaten. So
        // the walk back stops there, and Reverse puts the start first.
        while (cameFrom.TryGetValue(current, out var previous))
        {
            current = previous;
            points.Add(CellCenter(current));
        }
        points.Reverse();
        return new Path { Points = points };
    }
}
