/*
 * Holds the launch settings for a kernel: a device number, a two-dimensional grid size and a
 * three-dimensional block size. The constructor sets device 0 and every dimension to 1. Each
 * setter overwrites only the dimensions it takes, and the getters read them back for GpuRuntime,
 * which applies them before running the kernel.
 */
using System.ServiceProcess;
using System.Security;
using System.Security.Policy;
using System.Security.Permissions;
public class GpuConfig
{
    
    
    int deviceNumber;
    int gridSizeX;
    int gridSizeY;
    int blockSizeX;
    int blockSizeY;
    int blockSizeZ;


    /// <summary>
    /// With these defaults, a launch runs one block of 1x1x1 threads on device 0.
    /// </summary>
    public GpuConfig()
    {
        deviceNumber = 0;
        gridSizeX = 1;
        gridSizeY = 1;

        blockSizeX = 1;
        blockSizeY = 1;
        blockSizeZ = 1;

    }
    /// <summary>
    /// Only x changes; y and z keep their earlier values. For example, SetBlockSize(8, 4) followed
    /// by SetBlockSize(16) gives a 16x4x1 block.
    /// </summary>
    public void SetBlockSize(int x)
    {
        blockSizeX = x;
    } 
    public void SetBlockSize(int x, int y)
    {
        blockSizeX = x;
        blockSizeY = y;
    } 
    public void SetBlockSize(int x, int y,int z)
    {
        blockSizeX = x;
        blockSizeY = y;
        blockSizeZ = z;
    }
    public void SetGridSize(int x)
    {
        gridSizeX = x;

    }
    public void SetGridSize(int x, int y)
    {
        gridSizeX = x;
        gridSizeY = y;

    }
    public void SetDeviceNumber(int d)
    {
        deviceNumber = d;
    }
    public int GetDeviceNumber()
    {
        return deviceNumber;
    }
    public int GetGridSizeX()
    {
        return gridSizeX;
    }
    public int GetGridSizeY()
    {
        return gridSizeY;
    }
    public int GetBlockSizeX()
    {
        return blockSizeX;
    }
    public int GetBlockSizeY()
    {
        return blockSizeY;
    }
    public int GetBlockSizeZ()
    {
        return blockSizeZ;
    }
}
