// Stand-in for the MC# translator mcsharp-compiler.exe, a whole compiler of its own: it takes the
// source .mcs path and the output .cs path that mcsc passes and writes the source's text to the
// output unchanged, so a .mcs file that holds plain C# translates to itself.
using System.IO;

public class mcsharp_compiler
{
    public static void Main( string[] args )
    {
        File.Copy( args[0], args[1], true );
    }
}
