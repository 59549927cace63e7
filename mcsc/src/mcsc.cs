/*
 * Drives a two-stage build. First, each .mcs file named on the command line is translated to a .cs
 * file beside it, by an external translator found under the MCSHARPPATH directory. Then csc.exe
 * compiles those outputs together with the other files and options given, referencing the library
 * under the same directory. Main sorts the arguments, deletes earlier translation outputs, and
 * runs the translator once per file in argument order; only then does it build and run the csc
 * command. The output of both tools is echoed to the console, and csc's exit code becomes the
 * process exit code, while setup failures end the process with codes 1 to 3.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Collections;



public class mcsc
{
    //----------------------------------------------------------------------------
	// Fuction  : prints Compiler version and incorrect calling procedure
    //----------------------------------------------------------------------------
    public static void Usage()
    {
			Console.ForegroundColor = ConsoleColor.Blue;
			Console.BackgroundColor = ConsoleColor.Black;
		    // The version is read from the running assembly's metadata, so the banner needs no
		    // literal version text.
		    Console.WriteLine("MC# Compiler, v. " + Assembly.GetExecutingAssembly().GetName().Version);
			Console.ForegroundColor = ConsoleColor.White;
			Console.BackgroundColor = ConsoleColor.Black;
			Console.ForegroundColor = ConsoleColor.Green;
			Console.BackgroundColor = ConsoleColor.Black;
		    Console.WriteLine("Usage:");
		    Console.WriteLine(" mcsc filename_1.mcs ... filename_n.mcs fn_1.cs ... fn_n.cs [-o fileout] [/csc options]");
			Console.ForegroundColor = ConsoleColor.White;
			Console.BackgroundColor = ConsoleColor.Black;
    }

    //----------------------------------------------------------------------------
	// Entry point
    //----------------------------------------------------------------------------
    public static void Main( String[] args )
    {
		// With no arguments, only the usage text is shown and nothing is built.
		if( args.Length == 0 )
		{
			Usage();
			return;
		}
		
		// A version switch is recognised only when it is the sole argument; mixed with other
		// arguments, "-v" falls to the loop below and is handed to csc.
		if( args.Length == 1 && (args[0] == "-v" || args[0] == "--v" || args[0] == "-version" || args[0] == "--version") )
		{
			Console.ForegroundColor = ConsoleColor.Green;
			Console.BackgroundColor = ConsoleColor.Black;
		    Console.WriteLine("MC# Compiler, v. " + Assembly.GetExecutingAssembly().GetName().Version);
			Console.ForegroundColor = ConsoleColor.White;
			Console.BackgroundColor = ConsoleColor.Black;
			return;
		}
			
        // build_opt and cs_filenames are single strings of quoted, space-separated csc arguments,
        // while mcs_filenames and compiled_filenames hold one path per entry.
        var build_opt = "";
        var cs_filenames = "";
        var mcs_filenames = new ArrayList();
		var compiled_filenames = new ArrayList();

		for( var i = 0; i < args.Length; i++ )
		{
			// Arguments ending in ".mcs" are collected in mcs_filenames for translation. "-o NAME"
			// names the program that csc writes. Other arguments starting with "/" or "-" are
			// wrapped in quotes and passed to csc. Everything else is appended, quoted too, to
			// cs_filenames, so a name containing spaces reaches csc as one argument.
			if( args[i].EndsWith(".mcs") )
			{
				mcs_filenames.Add( args[i] );
			}
			else if( args[i] == "-o" && i + 1 < args.Length )
			{
				// The ++i consumes the next argument as the output name, so "-o app.exe" becomes
				// "/out:app.exe" in quotes; a trailing "-o" with nothing after it fails this test
				// and is passed to csc by the next branch.
				build_opt += "\"/out:" + args[++i] + "\" ";
			}
			else if( args[i].StartsWith("/") || args[i].StartsWith("-") )
			{
				build_opt += "\"" + args[i] + "\" ";
			}
			else
			{
				cs_filenames = cs_filenames + "\"" + args[i] + "\" ";
			}
		}
		
		var current_directory = Environment.CurrentDirectory;
		// A trailing separator lets file names be appended directly below; for example, C:\work
		// becomes C:\work\.
		if( !current_directory.EndsWith( "" + Path.DirectorySeparatorChar ) )
		{
			current_directory += Path.DirectorySeparatorChar;
		}


		var mcsharp = Environment.GetEnvironmentVariable("MCSHARPPATH");
		// Both the translator and the runtime library are located under this directory, so the
		// build cannot proceed without it and the process exits with code 3.
		if( mcsharp == null )
		{
			Console.ForegroundColor = ConsoleColor.Red;
			Console.BackgroundColor = ConsoleColor.Black;
			Console.WriteLine("Error mcsc1: Installation is corrupted! Couldn`t find environment variable MCSHARPPATH");
			Console.ForegroundColor = ConsoleColor.White;
			Console.BackgroundColor = ConsoleColor.Black;
			Environment.Exit(3);
		}
		
		
		
		
		// remove old *.cs files if needed
		foreach( string file_name in mcs_filenames )
		{
			// The same name that the translation below writes: the last four characters (".mcs")
			// give way to ".cs". Deleting it first means that if translation fails, no stale output
			// is left behind for csc to compile.
			var compiled_file_name = file_name.Substring( 0, file_name.Length - 4 ) + ".cs";
			if( File.Exists( compiled_file_name) )
			{
				File.Delete(compiled_file_name);
			}
		}


		foreach( string file_name in mcs_filenames )
		{
			var command_line = "";
			
			// The name is tried as given, then with the current directory prefixed; this path,
			// with ".cs" in place of ".mcs", is both the translator's output and what csc later
			// receives.
			var full_file_name = file_name;
			if( !File.Exists( full_file_name ) ) full_file_name = current_directory + full_file_name;
			command_line = command_line + "\"" + full_file_name + "\" ";
			var compiled_file_name = full_file_name.Substring( 0, full_file_name.Length - 4 ) + ".cs";
			command_line = command_line + "\"" + compiled_file_name + "\"";
			compiled_filenames.Add( compiled_file_name );
			// A missing source ends the run with exit code 2; files already translated in earlier
			// iterations stay on disk.
			if( !File.Exists( full_file_name ) ) 
			{
				Console.ForegroundColor = ConsoleColor.Red;
				Console.BackgroundColor = ConsoleColor.Black;
				Console.WriteLine("Error! Can't find file " + full_file_name );
				Console.ForegroundColor = ConsoleColor.White;
				Console.BackgroundColor = ConsoleColor.Black;
				Environment.Exit(2);
			}
			

			// The translator gets two quoted arguments, source then output path, and runs without
			// a window, with both of its streams captured.
			var mproc = new ProcessStartInfo();
			mproc.FileName = Path.Combine( mcsharp, "bin\\mcsharp-compiler.exe" );
			mproc.WorkingDirectory = Environment.CurrentDirectory;
			mproc.Arguments = command_line;
			mproc.UseShellExecute = false;
			mproc.CreateNoWindow = true;
			mproc.RedirectStandardOutput = true;
			mproc.RedirectStandardError = true;
			var mprocess = Process.Start(mproc);
			// Standard error is read in the background while standard output is read to the end,
			// so the translator never stalls on a full pipe.
			var sErr = mprocess.StandardError.ReadToEndAsync();
			var sOut = mprocess.StandardOutput.ReadToEnd();
			// Waiting here runs the translations one at a time, each finishing before the next one
			// starts and before csc runs.
			mprocess.WaitForExit();
			Console.WriteLine( sOut );
			sOut = sErr.Result;
			Console.WriteLine( sOut );
		}

        var command_str = new StringBuilder();
		// Argument order for csc is the runtime library reference, then user options, then plain
		// .cs files, then the translated files.
		command_str.Append( "\"/r:" + Path.Combine( mcsharp, "bin\\mcsharp.dll" ) + "\" " );
		command_str.Append(build_opt);
		command_str.Append(" ");
		command_str.Append( cs_filenames );
        command_str.Append(" ");
        foreach (var compiled_file_name in compiled_filenames)
        {
			command_str.Append( "\"" );
            command_str.Append( compiled_file_name );
			command_str.Append( "\" " );
        }

        // The full command is echoed before it runs, so the user sees exactly what csc was given.
        Console.WriteLine("csc.exe " + command_str.ToString());

		var info = new ProcessStartInfo();
		// With UseShellExecute off, csc.exe is found by the usual search that includes PATH, which
		// is why a not-found failure is reported as a PATH problem.
		info.FileName = "csc.exe";
		info.Arguments = command_str.ToString();
		info.UseShellExecute = false;
        info.CreateNoWindow = true;
        info.RedirectStandardOutput = true;
        info.RedirectStandardError = true;
		
		Process process = null;
        try
        {
		    process = Process.Start(info);
        }
		catch (System.ComponentModel.Win32Exception e)
		{
			if (e.NativeErrorCode == 2) // ERROR_FILE_NOT_FOUND
                {
				   Console.WriteLine("ERROR: C#-compiler csc.exe not found");
				   Console.WriteLine("The directory containing csc.exe must be specified in the PATH variable");
				}
			else
				{
				   Console.WriteLine("ERROR: Something is wrong during the start of the C#-compiler csc.exe");
                   Console.WriteLine("Error description: " + e.Message);
				}
			// Either kind of start failure ends the process with exit code 1.
			Environment.Exit(1);
		}
        // The streams are handled the same way as for the translator, so csc cannot stall on a
        // full error pipe.
        var sError = process.StandardError.ReadToEndAsync();
        var sOutput = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Console.WriteLine(sOutput);
		sOutput = sError.Result;
        Console.WriteLine(sOutput);
		// csc's exit code becomes this program's, so a caller can tell whether compilation
		// succeeded.
		Environment.ExitCode = process.ExitCode;
    }
}
