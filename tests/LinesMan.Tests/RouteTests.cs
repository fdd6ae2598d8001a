/*
 * Exercises the distance and geometry helpers on small hand-made shapes whose answers can be
 * worked out by hand. Points are built latitude first, then longitude, and all offsets are in
 * degrees.
 */
using System.Collections.Generic;
using GMap.NET;
using LinesMan;
using Xunit;

public class RouteTests
{
    private static PointLatLng P(double lat, double lng) => new PointLatLng(lat, lng);

    [Fact]
    public void HubenyGivesTheKnownLengthsOfOneDegree()
    {
        coords cm = new coords();
        // The last argument rounds both values to whole metres before comparing.
        Assert.Equal(110574, cm.calcDistHubeny(0, 0, 1, 0), 0);   // latitude, from the equator
        Assert.Equal(111319, cm.calcDistHubeny(0, 0, 0, 1), 0);   // longitude, on the equator
    }

    [Fact]
    public void InOutTellsInsideOutsideAndTheNotchOfAConcavePolygon()
    {
        // InOut returns 1 for a point inside and 0 for one outside; the polygon closes by
        // repeating its first point.
        RouteLib rb = new RouteLib();
        // A "C" opening east: its notch spans latitudes 1..2 from longitude 1 eastwards.
        List<PointLatLng> polygon = new List<PointLatLng>
        {
            P(0, 0), P(3, 0), P(3, 3), P(2, 3), P(2, 1), P(1, 1), P(1, 3), P(0, 3), P(0, 0),
        };
        Assert.Equal(1, rb.InOut(polygon, P(0.5, 2)));
        Assert.Equal(1, rb.InOut(polygon, P(2.5, 0.5)));
        // Latitude 1.5 and longitude 2 fall in the notch, so this point is outside even though it
        // lies within the polygon's bounding box.
        Assert.Equal(0, rb.InOut(polygon, P(1.5, 2)));
        Assert.Equal(0, rb.InOut(polygon, P(5, 5)));
    }

    [Fact]
    public void ParaLineMovesASegmentToItsLeftForAPositiveDistanceAndToItsRightForANegativeOne()
    {
        RouteLib rb = new RouteLib();
        List<PointLatLng> east = new List<PointLatLng> { P(0, 0), P(0, 1) };
        List<PointLatLng> result = new List<PointLatLng>();

        // Heading east, left is north, so both points move up by 0.001 in latitude and keep their
        // longitudes.
        Assert.True(rb.ParaLine(east, 0.001, result));
        Assert.Equal(2, result.Count);
        Assert.Equal(0.001, result[0].Lat, 9);
        Assert.Equal(0, result[0].Lng, 9);
        Assert.Equal(0.001, result[1].Lat, 9);
        Assert.Equal(1, result[1].Lng, 9);

        // The same list is passed again and still holds two points, so ParaLine replaces its
        // contents rather than appending.
        Assert.True(rb.ParaLine(east, -0.001, result));
        Assert.Equal(2, result.Count);
        Assert.Equal(-0.001, result[0].Lat, 9);
        Assert.Equal(-0.001, result[1].Lat, 9);
    }

    [Fact]
    public void ParaLineGivesABentLinesCornerTheCrossingOfTheOffsetLines()
    {
        RouteLib rb = new RouteLib();
        // East, then north: the left side is north of the first leg and west of the second.
        List<PointLatLng> bent = new List<PointLatLng> { P(0, 0), P(0, 1), P(1, 1) };
        List<PointLatLng> result = new List<PointLatLng>();

        Assert.True(rb.ParaLine(bent, 0.001, result));
        Assert.Equal(3, result.Count);
        // The corner (0,1) becomes (0.001, 0.999). That is where the first leg, moved north to
        // latitude 0.001, meets the second leg, moved west to longitude 0.999.
        Assert.Equal(0.001, result[1].Lat, 9);
        Assert.Equal(0.999, result[1].Lng, 9);
        Assert.Equal(1, result[2].Lat, 9);
        Assert.Equal(0.999, result[2].Lng, 9);

        // To the right: south of the first leg and east of the second.
        Assert.True(rb.ParaLine(bent, -0.001, result));
        Assert.Equal(-0.001, result[1].Lat, 9);
        // To the right, the corner is where latitude -0.001 meets longitude 1.001.
        Assert.Equal(1.001, result[1].Lng, 9);
    }

    [Fact]
    public void CrossLineFindsASquareCrossingEitherWayRound()
    {
        RouteLib rb = new RouteLib();
        // x = 2 from y 0 to 4, and y = 1 from x 0 to 5.
        Assert.True(rb.CrossLine(2, 0, 2, 4, 0, 1, 5, 1));
        Assert.True(rb.CrossLine(0, 1, 5, 1, 2, 0, 2, 4));
    }

    [Fact]
    public void ParaLineRefusesALineOfOnePoint()
    {
        List<PointLatLng> result = new List<PointLatLng> { P(9, 9) };
        // With fewer than two points there is no segment to offset, so the call fails and result
        // keeps its single entry.
        Assert.False(new RouteLib().ParaLine(new List<PointLatLng> { P(0, 0) }, 0.001, result));
        Assert.Single(result);
    }

    [Fact]
    public void GetAngleIsZeroNorthAndNinetyEast()
    {
        RouteLib rb = new RouteLib();
        // The angle is a bearing in degrees from north, turning clockwise: due north gives 0 and
        // due east gives 90.
        Assert.Equal(0, rb.getAngle(P(0, 0), P(1, 0)), 9);
        Assert.Equal(90, rb.getAngle(P(0, 0), P(0, 1)), 9);
    }
}
