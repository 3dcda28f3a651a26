using Xunit;

public unsafe class KdTreeTests
{
    private static short** Points(short[,] coordinates)
    {
        int n = coordinates.GetLength(0), dim = coordinates.GetLength(1);
        short** points = Module1.annAllocPts(n, dim);
        for (int i = 0; i < n; i++)
        {
            for (int d = 0; d < dim; d++)
            {
                ((short*)*(int*)((byte*)points + i * 4))[d] = coordinates[i, d];
            }
        }
        return points;
    }

    private static short Coordinate(short** points, int index, int d)
    {
        return ((short*)*(int*)((byte*)points + index * 4))[d];
    }

    [Fact]
    public void SplitCutsTheWidestDimensionAtTheMedian()
    {
        // Dimension 0 spans 100..106 and dimension 1 spans -40..60, so dimension 1 is cut. Sorted,
        // it is -40,-20,0,10,30,50,60: three go low, and the cut is the midpoint of 0 and 10,
        // which is 5. A null box is accepted here.
        short[,] coordinates = { { 100, 50 }, { 101, -40 }, { 102, 30 }, { 103, -20 }, { 104, 0 }, { 105, 10 }, { 106, 60 } };
        short** points = Points(coordinates);
        int* pidx = stackalloc int[7];
        for (int i = 0; i < 7; i++)
        {
            pidx[i] = i;
        }
        int cutDim, lowCount;
        short cutValue;
        Module1.kd_split(points, pidx, null, 7, 2, &cutDim, &cutValue, &lowCount);
        Assert.Equal(1, cutDim);
        Assert.Equal(3, lowCount);
        short lowMax = short.MinValue, highMin = short.MaxValue;
        for (int i = 0; i < 7; i++)
        {
            short value = Coordinate(points, pidx[i], 1);
            if (i < 3 && value > lowMax) lowMax = value;
            if (i >= 3 && value < highMin) highMin = value;
        }
        Assert.Equal(0, lowMax);
        Assert.Equal(10, highMin);
        Assert.Equal(5, cutValue);
        // Whatever the order, pidx must still hold each index exactly once.
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6 }, Sorted(pidx, 7));
    }

    [Fact]
    public void BoxSplitPutsInsidePointsFirst()
    {
        short** points = Points(new short[,] { { 9, 9 }, { 1, 1 }, { -5, 0 }, { 2, 3 }, { 0, 4 } });
        Module1.ANNorthRect box;
        // Against [0,3]^2 only (1,1) and (2,3) are inside. (0,4) fails on its second coordinate.
        Module1.ANNorthRect_init(&box, 2, 0, 3);
        int* pidx = stackalloc int[5];
        for (int i = 0; i < 5; i++)
        {
            pidx[i] = i;
        }
        int inside;
        Module1.annBoxSplit(points, pidx, 5, 2, &box, &inside);
        Assert.Equal(2, inside);
        Assert.Equal(new[] { 1, 3 }, Sorted(pidx, 2));
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Sorted(pidx, 5));

        // The three points left after the inside ones all lie outside, so none are counted.
        Module1.annBoxSplit(points, pidx + 2, 3, 2, &box, &inside);
        Assert.Equal(0, inside);
    }

    [Fact]
    public void StatisticsMergeAndLeavesCountTheTrivialLeafAndCapTheAspectRatio()
    {
        Module1.ANNkdStats total, leafStats;
        Module1.ANNkd_leaf leaf, trivial;
        Module1.ANNorthRect box;
        Module1.ANNorthRect_init(&box, 2, 0, 4);
        *((short*)*(int*)((byte*)&box + 4)) = 2;
        Module1.ANNkd_leaf_getStats(&leaf, 2, &total, &box);
        Assert.Equal(new[] { 1, 0 }, new[] { *(int*)((byte*)&total + 12), *(int*)((byte*)&total + 16) });
        Assert.Equal(2f, *(float*)((byte*)&total + 32));

        // A leaf counts as trivial only when it is KD_TRIVIAL. It is reset to null so that later
        // tests see no trivial leaf.
        Module1.KD_TRIVIAL = &trivial;
        *((short*)*(int*)((byte*)&box + 4)) = 0;
        Module1.ANNkd_leaf_getStats(&trivial, 2, &leafStats, &box);
        Module1.KD_TRIVIAL = null;
        Assert.Equal(new[] { 1, 1 }, new[] { *(int*)((byte*)&leafStats + 12), *(int*)((byte*)&leafStats + 16) });
        Assert.Equal(1000f, *(float*)((byte*)&leafStats + 32));

        *(int*)((byte*)&total + 28) = 2;
        *(int*)((byte*)&leafStats + 28) = 5;
        *(int*)((byte*)&total + 36) = 7;
        // Counts at 12 and 16 add, and the float at 32 adds (2 + 1000). Offset 28 takes the larger
        // value (2 and 5 give 5), and offset 36 keeps total's 7.
        Module1.ANNkdStats_merge(&total, &leafStats);
        Assert.Equal(new[] { 2, 1, 0, 0, 5, 7 }, new[] { *(int*)((byte*)&total + 12), *(int*)((byte*)&total + 16),
            *(int*)((byte*)&total + 20), *(int*)((byte*)&total + 24), *(int*)((byte*)&total + 28), *(int*)((byte*)&total + 36) });
        Assert.Equal(1002f, *(float*)((byte*)&total + 32));
    }

    [Fact]
    public void SearchLimitIsStored()
    {
        Module1.annMaxPtsVisit(25);
        Assert.Equal(25, Module1.ANNmaxPtsVisited);
    }

    private static int[] Sorted(int* pidx, int n)
    {
        int[] values = new int[n];
        for (int i = 0; i < n; i++)
        {
            values[i] = pidx[i];
        }
        System.Array.Sort(values);
        return values;
    }
}
