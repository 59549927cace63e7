// Stand-in for the GpuDotNet GPU library and its CUDA device, which these machines don't have.
// Device memory is an array on the host, and a kernel runs once on the host, on that memory only.
using System;

namespace GpuDotNet
{
    interface IDeviceMemory
    {
        Array HostArray { get; }
    }

    /// <summary>
    /// Device memory, here an array of the allocated length on the host.
    /// </summary>
    public class GlobalMemory<T> : IDeviceMemory
    {
        internal T[] array;

        internal GlobalMemory(int length)
        {
            array = new T[length];
        }

        Array IDeviceMemory.HostArray
        {
            get { return array; }
        }
    }
}

namespace GpuDotNet.Cuda
{
    public class CudaContext
    {
        public GlobalMemory<T> AllocateLinear<T>(int length)
        {
            return new GlobalMemory<T>(length);
        }

        public void CopyHostToDevice<T>(T[] source, int sourceIndex, GlobalMemory<T> target, int targetIndex, int count)
        {
            Array.Copy(source, sourceIndex, target.array, targetIndex, count);
        }

        public void CopyDeviceToHost<T>(GlobalMemory<T> source, int sourceIndex, T[] target, int targetIndex, int count)
        {
            Array.Copy(source.array, sourceIndex, target, targetIndex, count);
        }

        /// <summary>
        /// A kernel has finished when ExecuteUntyped returns, so there is nothing to wait for.
        /// </summary>
        public void Synchronize()
        {
        }
    }

    public class CudaKernel
    {
        Delegate kernel;
        CudaContext context = new CudaContext();

        public static CudaKernel Create(Delegate kernel, int deviceNumber)
        {
            return new CudaKernel { kernel = kernel };
        }

        public CudaContext Context
        {
            get { return context; }
        }

        /// <summary>
        /// The launch dimensions are taken and not used: the host runs the kernel once.
        /// </summary>
        public void SetGridSize(int x, int y)
        {
        }

        public void SetBlockSize(int x, int y, int z)
        {
        }

        /// <summary>
        /// Runs the kernel once, handing each GlobalMemory argument over as its array and every
        /// other argument as it is.
        /// </summary>
        public void ExecuteUntyped(object[] args)
        {
            var kernel_args = new object[args.Length];
            for (var i = 0; i < args.Length; i++)
            {
                var memory = args[i] as IDeviceMemory;
                kernel_args[i] = memory != null ? memory.HostArray : args[i];
            }
            kernel.DynamicInvoke(kernel_args);
        }
    }
}
