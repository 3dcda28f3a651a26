using Xunit;

public unsafe class PointTests
{
    [Fact]
    public void SampleStatisticsGiveCountMeanDeviationAndExtremes()
    {
        Module1.ANNsampStat stats;
        Module1.ANNsampStat_reset(&stats);
        Module1.ANNsampStat_add(&stats, 1);
        Module1.ANNsampStat_add(&stats, 2);
        Module1.ANNsampStat_add(&stats, 3);
        Assert.Equal(3, Module1.ANNsampStat_samples(&stats));
        Assert.Equal(2.0, Module1.ANNsampStat_mean(&stats));
        // The deviation divides by n - 1: for 1, 2, 3 this is ((1 + 0 + 1) / 2) squared-rooted,
        // giving 1.
        Assert.Equal(1.0, Module1.ANNsampStat_stdDev(&stats));
        Assert.Equal(1.0, Module1.ANNsampStat_min(&stats));
        Assert.Equal(3.0, Module1.ANNsampStat_max(&stats));
        // init clears the count and returns the same pointer it was given.
        Assert.True(Module1.ANNsampStat_init(&stats) == &stats);
        Assert.Equal(0, Module1.ANNsampStat_samples(&stats));
    }

    [Fact]
    public void PointsAreMadeCopiedAndFreed()
    {
        short* point = Module1.annAllocPt(3, 7);
        Assert.Equal(new short[] { 7, 7, 7 }, new[] { point[0], point[1], point[2] });
        point[1] = -4;
        short* copy = Module1.annCopyPt(3, point);
        Assert.True(copy != point);
        Assert.Equal(new short[] { 7, -4, 7 }, new[] { copy[0], copy[1], copy[2] });
        // The caller's pointer is set to null, not just the block released.
        Module1.annDeallocPt(&point);
        Assert.True(point == null);

        Module1.ANNmin_k buffer;
        *(int*)((byte*)&buffer + 8) = (int)copy;
        Module1.ANNmin_k_destroy(&buffer);

        short** points = Module1.annAllocPts(2, 3);
        short* second = (short*)*(int*)((byte*)points + 4);
        // Points are laid out back to back: 3 shorts make them 6 bytes apart.
        Assert.Equal(6, (byte*)second - (byte*)*(int*)points);
    }

    [Fact]
    public void NegativeDimensionGetsNoPoint()
    {
        Assert.True(Module1.annAllocPt(-1, 0) == null);
    }

    [Fact]
    public void DistancesAreSquaredAndDoNotWrap()
    {
        short* p = Module1.annAllocPt(2, 0);
        short* q = Module1.annAllocPt(2, 0);
        q[0] = 200;
        Assert.Equal(40000.0, Module1.annDist(2, p, q));
        p[1] = -30000;
        q[1] = 30000;
        // -30000 to 30000 differs by 60000, which is beyond short's range. The square is still
        // exact, so the difference is not wrapped.
        Assert.Equal(40000.0 + 60000.0 * 60000.0, Module1.annDist(2, p, q));

        short lo = 7, hi = 9;
        short[] queries = { 5, 8, 12 };
        double[] expected = { 4, 0, 9 };
        for (int i = 0; i < 3; i++)
        {
            fixed (short* query = &queries[i])
            {
                // 5 lies 2 below lo (4), 8 is inside (0), and 12 lies 3 above hi (9).
                Assert.Equal(expected[i], Module1.annBoxDistance(query, &lo, &hi, 1));
            }
        }
    }

    [Fact]
    public void BoxesHoldTheirCornersAndAreCleared()
    {
        Module1.ANNorthRect box;
        Module1.ANNorthRect_init(&box, 2, -3, 5);
        short* lo = (short*)*(int*)&box;
        short* hi = (short*)*(int*)((byte*)&box + 4);
        Assert.Equal(new short[] { -3, -3, 5, 5 }, new[] { lo[0], lo[1], hi[0], hi[1] });
        Module1.ANNorthRect_destroy(&box);
        // Both corner slots are cleared to zero.
        Assert.Equal(0L, *(long*)&box);

        Module1.ANNorthHalfSpace half;
        *(int*)&half = 1;
        *(short*)((byte*)&half + 4) = 2;
        *(int*)((byte*)&half + 8) = 3;
        Assert.True(Module1.ANNorthHalfSpace_init(&half) == &half);
        Assert.Equal(new[] { 0, 0, 0 }, new[] { *(int*)&half, *(short*)((byte*)&half + 4), *(int*)((byte*)&half + 8) });
    }
}
