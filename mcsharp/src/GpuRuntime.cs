/*
 * Runs a kernel built from a delegate, using a GpuConfig's launch settings, and moves numeric
 * arrays to device memory and back around the call. PrepareAndCallGpuMethod walks args twice in
 * the same order. The first pass builds gpu_args, putting each array's device buffer at that
 * array's index. After the kernel finishes, the second pass uses that shared index to copy each
 * buffer back into its host array.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Security;
using System.Security.Policy;
using System.Security.Permissions;
using GpuDotNet.Cuda;
using GpuDotNet;


public class GpuRuntime
{

    /// <summary>
    /// Copies int, float and double arrays in args to the device, runs the kernel, waits, then
    /// copies those arrays back into the same host arrays. Other arguments are passed by value. An
    /// array of another element type throws ArgumentException before the kernel runs. A null entry
    /// in args throws on GetType.
    /// </summary>
    public static void PrepareAndCallGpuMethod(GpuConfig gpuconfig, Delegate gpu_method_delegate, params object[] args)
    {


        // The kernel is created on the configured device, and its Context does all the allocations
        // and copies below, so every buffer lives on that device.
        CudaKernel gpu_method = CudaKernel.Create(gpu_method_delegate, gpuconfig.GetDeviceNumber());
        object[] gpu_args = new object[args.Length];





        // index keeps gpu_args aligned with args, so each kernel argument sits at the same
        // position as its host argument.
        int index = 0;

        foreach (object arg in args)
        {
            Type type = arg.GetType();


            if (type.IsArray)

            {
                Type elementType = type.GetElementType();
                if (elementType.Equals(typeof(int)))
                {
                    GlobalMemory<int> a;
                    // The device buffer has the same length as the host array and is filled in
                    // full from offset 0. For example, a 256-element int[] gets a 256-element
                    // buffer.
                    a = gpu_method.Context.AllocateLinear<int>(((Array)arg).Length);
                    gpu_method.Context.CopyHostToDevice((int[])arg, 0, a, 0, ((int[])arg).Length);
                    gpu_args[index] = a;

                }
                else if (elementType.Equals(typeof(float)))
                {
                    GlobalMemory<float> a;
                    a = gpu_method.Context.AllocateLinear<float>(((Array)arg).Length);
                    gpu_method.Context.CopyHostToDevice((float[])arg, 0, a, 0, ((float[])arg).Length);
                    gpu_args[index] = a;
                }
                else if (elementType.Equals(typeof(double)))
                {
                    GlobalMemory<double> a;
                    a = gpu_method.Context.AllocateLinear<double>(((Array)arg).Length);
                    gpu_method.Context.CopyHostToDevice((double[])arg, 0, a, 0, ((double[])arg).Length);
                    gpu_args[index] = a;
                }
                else { throw new ArgumentException("Error: gpu methods support int, float and doubele arrays only."); }



            }
            else
            {
                gpu_args[index] = arg;
            }

            index++;
        }
        // Only grid x and y are taken from the config; the block uses all three dimensions.
        gpu_method.SetGridSize(gpuconfig.GetGridSizeX(), gpuconfig.GetGridSizeY());
        gpu_method.SetBlockSize(gpuconfig.GetBlockSizeX(), gpuconfig.GetBlockSizeY(), gpuconfig.GetBlockSizeZ());

        gpu_method.ExecuteUntyped(gpu_args);

        // The host waits here for the kernel to finish, so the copies below read its completed
        // results.
        gpu_method.Context.Synchronize();

        // Reset so the second pass reads each buffer at the same position the first pass stored
        // it.
        index = 0;

        foreach (object arg in args)
        {
            Type type = arg.GetType();


            if (type.IsArray)

            {
                Type elementType = type.GetElementType();
                if (elementType.Equals(typeof(int)))
                {
                    // This cast holds because, for an int[] at this index, the first pass stored a
                    // GlobalMemory<int>; the float and double branches follow the same rule.
                    gpu_method.Context.CopyDeviceToHost((GlobalMemory<int>)gpu_args[index], 0, (int[])arg, 0, ((int[])arg).Length);

                }
                else if (elementType.Equals(typeof(float)))
                {
                    gpu_method.Context.CopyDeviceToHost((GlobalMemory<float>)gpu_args[index], 0, (float[])arg, 0, ((float[])arg).Length);
                }
                else if (elementType.Equals(typeof(double)))
                {
                    gpu_method.Context.CopyDeviceToHost((GlobalMemory<double>)gpu_args[index], 0, (double[])arg, 0, ((double[])arg).Length);

                }
                else { Console.WriteLine("Error: gpu methods support int, float and doubele arrays only."); }



            }



            index++;

        }
    }
 
}
