/*
 * Runs host kernels through GpuRuntime.PrepareAndCallGpuMethod with a GpuConfig and checks two
 * outcomes: what the kernel writes lands in the caller's own arrays, and a call whose arrays
 * include a long[] is refused with ArgumentException before the kernel is invoked.
 */
using System;
using Xunit;

public class GpuRuntimeTests
{
    static void Scale(int[] a, float[] b, double[] c, int n)
    {
        for (var i = 0; i < a.Length; i++) a[i] *= n;
        for (var i = 0; i < b.Length; i++) b[i] += n;
        for (var i = 0; i < c.Length; i++) c[i] /= n;
    }

    [Fact]
    public void KernelResultsReachTheCallersArrays()
    {
        var config = new GpuConfig();
        config.SetGridSize(2, 1);
        config.SetBlockSize(4, 1, 1);
        int[] a = { 1, 2, 3 };
        float[] b = { 0.5f, 1.5f };
        double[] c = { 3.0, 9.0 };

        // With n = 3 the expected arrays follow from Scale: a becomes 1*3, 2*3, 3*3 = 3, 6, 9; b
        // becomes 0.5+3, 1.5+3 = 3.5, 4.5; c becomes 3/3, 9/3 = 1, 3.
        GpuRuntime.PrepareAndCallGpuMethod(config, new Action<int[], float[], double[], int>(Scale), a, b, c, 3);

        Assert.Equal(new[] { 3, 6, 9 }, a);
        Assert.Equal(new[] { 3.5f, 4.5f }, b);
        Assert.Equal(new[] { 1.0, 3.0 }, c);
    }

    [Fact]
    public void OtherArraysAreRefusedBeforeTheKernelRuns()
    {
        var ran = false;

        Assert.Throws<ArgumentException>(() => GpuRuntime.PrepareAndCallGpuMethod(new GpuConfig(),
            new Action<long[], int[]>((l, a) => ran = true), new long[] { 1, 2 }, new[] { 4, 5 }));

        Assert.False(ran);
    }
}
