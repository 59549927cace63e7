/*
 * Checks mcsc end to end: each test writes sources into its own fresh temporary folder, starts
 * mcsc.exe through Run, and judges it by exit code, captured standard output and the files left
 * behind. Dispose removes the folder afterwards. xUnit builds a new instance for every test, so no
 * two tests share a folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Runs mcsc as a user does: under Mono in a temporary folder, with MCSHARPPATH at the repo root,
// MONO_IOMAP=all and the folder of the real csc.exe on PATH.
public class McscTests : IDisposable
{
    /// <summary>
    /// Two levels above the test assembly's folder; mcsc.exe is looked for in its bin folder, and
    /// it is the default MCSHARPPATH.
    /// </summary>
    static readonly string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
    /// <summary>
    /// Uses the NuGet package cache, or HOME/.nuget/packages when NUGET_PACKAGES is unset, and
    /// points at the folder holding the real csc.exe.
    /// </summary>
    static readonly string csc_dir = Path.Combine(Environment.GetEnvironmentVariable("NUGET_PACKAGES")
        ?? Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".nuget", "packages"),
        "microsoft.net.compilers.toolset", "4.14.0", "tasks", "net472");
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    void Write(string name, string text)
    {
        // Creates subfolders first, so names such as v1.mcsx/a.mcs can be written.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, name)));
        File.WriteAllText(Path.Combine(dir, name), text);
    }

    /// <summary>
    /// A null mcsharppath means root, and an empty one means the variable is absent. A null path
    /// prepends csc_dir to the inherited PATH.
    /// </summary>
    int Run(string arguments, out string output, string mcsharppath = null, string path = null)
    {
        var info = new ProcessStartInfo("mono", arguments);
        info.WorkingDirectory = dir;
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        info.EnvironmentVariables["MCSHARPPATH"] = mcsharppath ?? root;
        info.EnvironmentVariables["PATH"] = path ?? csc_dir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
        // The entry is set above and then removed, so the child sees no MCSHARPPATH at all, not an
        // empty one.
        if (mcsharppath == "") info.EnvironmentVariables.Remove("MCSHARPPATH");
        using (var process = Process.Start(info))
        {
            // Reading stdout asynchronously before waiting keeps a full pipe from stalling the
            // child. After 60 seconds it is killed, and the second WaitForExit makes ExitCode
            // readable.
            var read = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(60000)) process.Kill();
            output = read.Result;
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    int Mcsc(string arguments, out string output, string mcsharppath = null, string path = null)
    {
        return Run("\"" + Path.Combine(root, "bin", "mcsc.exe") + "\" " + arguments, out output, mcsharppath, path);
    }

    [Fact]
    public void CompilesMcsAndCsFilesIntoOneNamedProgram()
    {
        Write("main.mcs", "public class main { public static void Main() { System.Console.WriteLine(Twice.Of(21) + Shout.Of(\"hi\")); } }");
        Write("twice.mcs", "public class Twice { public static int Of(int n) { return 2 * n; } }");
        Write("my prog.cs", "public class Shout { public static string Of(string s) { return s.ToUpper(); } }");
        string output;

        // The expected output is Twice.Of(21) + Shout.Of("hi") = 42 + HI = 42HI, and "my prog.cs"
        // checks quoting of a name with a space.
        Mcsc("main.mcs twice.mcs \"my prog.cs\" -o sum.exe", out output);

        Assert.True(File.Exists(Path.Combine(dir, "main.cs")) && File.Exists(Path.Combine(dir, "twice.cs")), output);
        Assert.Equal(0, Run("sum.exe", out output));
        Assert.Equal("42HI", output.Trim());
    }

    [Fact]
    public void DeletesOnlyTheStaleTranslationOfItsOwnFile()
    {
        Write("v1.mcsx/a.mcs", "public class a { public static void Main() { } }");
        Write("v1.csx/a.cs", "users own file");
        string output;

        // v1.csx/a.cs differs from this source's path only in the folder's extension, and it must
        // survive.
        Mcsc("v1.mcsx/a.mcs", out output);

        Assert.True(File.Exists(Path.Combine(dir, "v1.csx", "a.cs")), output);
    }

    [Fact]
    public void PrintsMuchTranslatorErrorOutputWithoutHanging()
    {
        Write("bin/noisy.cs", "public class noisy { public static void Main() { System.Console.Error.Write(new string('e', 200000)); } }");
        Write("a.mcs", "");
        string output;
        // Builds a program that writes 200000 characters to stderr into bin/mcsharp-compiler.exe,
        // so mcsc uses it as translator once MCSHARPPATH points at the folder.
        Run("\"" + Path.Combine(csc_dir, "csc.exe") + "\" /out:bin/mcsharp-compiler.exe bin/noisy.cs", out output);

        Mcsc("a.mcs", out output, mcsharppath: dir);

        Assert.Contains(new string('e', 200000), output);
    }

    [Fact]
    public void PrintsUsageAndVersion()
    {
        string output;

        // Empty arguments print usage and a lone -v prints the version. With a file given, -v gets
        // no banner and must appear quoted in the output.
        Mcsc("", out output);
        Assert.Contains("Usage:", output);

        Mcsc("-v", out output);
        Assert.Equal("MC# Compiler, v. 1.0.0.0", output.Trim());

        Write("a.mcs", "public class a { public static void Main() { } }");
        Mcsc("-v a.mcs", out output);
        Assert.DoesNotContain("MC# Compiler", output);
        Assert.Contains("\"-v\"", output);
    }

    [Fact]
    public void ReportsAMissingInstallationSourceOrCompiler()
    {
        Write("a.mcs", "public class a { public static void Main() { } }");
        string output;

        // Exit code 3 means no MCSHARPPATH and 2 means a missing source. A PATH holding only the
        // temporary folder hides csc.exe.
        Assert.Equal(3, Mcsc("a.mcs", out output, mcsharppath: ""));
        Assert.Contains("Couldn`t find environment variable MCSHARPPATH", output);

        Assert.Equal(2, Mcsc("missing.mcs", out output));
        Assert.Contains("Can't find file", output);

        Mcsc("a.mcs", out output, path: dir);
        Assert.Contains("csc.exe not found", output);

        Write("bad.mcs", "class {");
        Assert.NotEqual(0, Mcsc("bad.mcs", out output));
    }
}
