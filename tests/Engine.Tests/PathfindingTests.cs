/*
 * Checks FindPath on a 5 by 5 grid of 64-unit cells, with column 2 blocked except in row 4.
 */
using Xunit;

namespace Engine.Tests;

public sealed class PathfindingTests : TestGame
{
    [Fact]
    public void PathsGoAroundBlockedCellsAndNeverToBlockedOrOutsideOnes()
    {
        Pathfinding.Configure(64, 5, 5);
        for (var y = 0; y < 4; y++) Pathfinding.SetBlocked(2, y);

        // From cell (0,0) to (4,0) the path runs 5 cells down, 3 across and 5 back up, 13 points
        // with no diagonal steps. Each point is a cell centre, such as (32, 32) or (160, 288) in
        // the gap.
        var path = Pathfinding.FindPath(new Vector2(10, 10), new Vector2(300, 20));

        Assert.Equal(13, path.Points.Count);
        Assert.Equal(new Vector2(32, 32), path.Points[0]);
        Assert.Equal(new Vector2(288, 32), path.Points[^1]);
        Assert.Contains(new Vector2(160, 288), path.Points);
        // A goal in a blocked cell or off the grid (x -1, or 330 in column 5) gives no path.
        Assert.False(Pathfinding.FindPath(Vector2.Zero, new Vector2(130, 10)).Found);
        Assert.False(Pathfinding.FindPath(Vector2.Zero, new Vector2(-1, 10)).Found);
        Assert.False(Pathfinding.FindPath(Vector2.Zero, new Vector2(330, 10)).Found);

        Pathfinding.SetBlocked(2, 4);
        Assert.False(Pathfinding.FindPath(new Vector2(10, 10), new Vector2(300, 20)).Found);
        Pathfinding.SetBlocked(2, 4, blocked: false);
        Assert.True(Pathfinding.FindPath(new Vector2(10, 10), new Vector2(300, 20)).Found);
    }
}
