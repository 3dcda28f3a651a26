// The library as a caller uses it: points, a distance, a box, a split and sample statistics.
using System;

internal static class Example
{
    private static unsafe void Main()
    {
        const int n = 6;
        const int dim = 2;
        short[,] coordinates = { { 0, 0 }, { 200, 0 }, { 30, 5 }, { 120, 10 }, { 60, 2 }, { 90, 8 } };
        short** points = Module1.annAllocPts(n, dim);
        for (int i = 0; i < n; i++)
        {
            // Each entry of the point array is a 4-byte address, so entry i is read as an int at
            // byte offset i * 4 and then used as a pointer. This only holds while the heap lies
            // below 2 GiB.
            short* point = (short*)*(int*)((byte*)points + i * 4);
            point[0] = coordinates[i, 0];
            point[1] = coordinates[i, 1];
        }
        short* first = (short*)*(int*)points;
        short* second = (short*)*(int*)((byte*)points + 4);
        // Distances are squared: (0,0) to (200,0) prints 40000.
        Console.WriteLine($"annDist between points 0 and 1: {Module1.annDist(dim, first, second)}");

        Module1.ANNorthRect box;
        Module1.ANNorthRect_init(&box, dim, 50, 100);
        // The box keeps its lo corner's address at offset 0 and its hi corner's at offset 4.
        short* lo = (short*)*(int*)&box;
        short* hi = (short*)*(int*)((byte*)&box + 4);
        // Point 0 lies 50 below the box in each dimension, so this prints 50*50 + 50*50 = 5000.
        Console.WriteLine($"annBoxDistance from point 0 to [50, 100]^2: {Module1.annBoxDistance(first, lo, hi, dim)}");

        int* pidx = stackalloc int[n];
        for (int i = 0; i < n; i++)
        {
            pidx[i] = i;
        }
        int cutDim;
        short cutValue;
        int lowCount;
        // pidx is reordered in place so that its first lowCount indices are the points on the low
        // side of the cut.
        Module1.kd_split(points, pidx, &box, n, dim, &cutDim, &cutValue, &lowCount);
        Console.WriteLine($"kd_split: cut dimension {cutDim}, cut value {cutValue}, low side {lowCount} of {n}");

        Module1.ANNsampStat stats;
        Module1.ANNsampStat_reset(&stats);
        for (int i = 1; i < n; i++)
        {
            Module1.ANNsampStat_add(&stats, Module1.annDist(dim, first, (short*)*(int*)((byte*)points + i * 4)));
        }
        Console.WriteLine($"distances from point 0: count {Module1.ANNsampStat_samples(&stats)}, "
            + $"mean {Module1.ANNsampStat_mean(&stats)}, standard deviation {Module1.ANNsampStat_stdDev(&stats):F2}, "
            + $"min {Module1.ANNsampStat_min(&stats)}, max {Module1.ANNsampStat_max(&stats)}");
        Module1.ANNorthRect_destroy(&box);
    }
}
