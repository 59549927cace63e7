using System;
using System.IO;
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

        GpuRuntime.PrepareAndCallGpuMethod(config, new Action<int[], float[], double[], int>(Scale), a, b, c, 3);

        Assert.Equal(new[] { 3, 6, 9 }, a);
        Assert.Equal(new[] { 3.5f, 4.5f }, b);
        Assert.Equal(new[] { 1.0, 3.0 }, c);
    }

    [Fact]
    public void OtherArraysPrintAnErrorAndTheRestStillReachTheKernel()
    {
        object got_long = "unset";
        int[] got_ints = null;
        var got_n = 0;
        var output = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(output);
        try
        {
            GpuRuntime.PrepareAndCallGpuMethod(new GpuConfig(),
                new Action<long[], int[], int>((l, a, n) => { got_long = l; got_ints = a; got_n = n; }),
                new long[] { 1, 2 }, new[] { 4, 5 }, 7);
        }
        finally
        {
            Console.SetOut(stdout);
        }

        Assert.Contains("Error: gpu methods support int, float and doubele arrays only.", output.ToString());
        Assert.Null(got_long);
        Assert.Equal(new[] { 4, 5 }, got_ints);
        Assert.Equal(7, got_n);
    }
}
