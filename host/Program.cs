// The start: runs the game's scenes over the engine stand-in and prints what happens.
using System;
using System.IO;

/// <summary>
/// Parses option/value pairs, builds a Session over the prefs file and optional input script, then
/// loads one scene, steps it for a number of frames and prints the trace. Bad options, numbers or
/// script lines exit with 2; otherwise the exit is 0 without recorded errors, 1 with any.
/// </summary>
public static class Program
{
	const string Usage = "usage: dotnet run --project host -- [--scene NAME|INDEX] [--frames N] [--input FILE] [--prefs FILE] [--trace N]";

	public static int Main(string[] args)
	{
		string scene = "0";
		int frames = 600;
		string inputFile = null;
		string prefs = "player.prefs";
		int traceEvery = 30;
		Session session;
		try
		{
			for (int i = 0; i < args.Length; i++)
			{
				// Every option takes the next argument as its value, so a trailing "--frames" with
				// nothing after it throws here.
				string value = i + 1 < args.Length ? args[i + 1] : null;
				if (value == null)
				{
					throw new ArgumentException("missing value after " + args[i]);
				}
				switch (args[i])
				{
					case "--scene": scene = value; break;
					case "--frames": frames = int.Parse(value); break;
					case "--input": inputFile = value; break;
					case "--prefs": prefs = value; break;
					case "--trace": traceEvery = int.Parse(value); break;
					default: throw new ArgumentException("unknown option " + args[i]);
				}
				// Skips the value just consumed.
				i++;
			}
			session = new Session(prefs);
			session.traceEvery = traceEvery;
			if (inputFile != null)
			{
				session.Input(File.ReadAllText(inputFile));
			}
		}
		catch (Exception e)
		{
			Console.Error.WriteLine(e.Message);
			Console.Error.WriteLine(Usage);
			return 2;
		}

		// Set only now, so trace lines from before this point are kept but not printed.
		session.echo = Console.WriteLine;
		session.Load(scene);
		session.Run(frames);
		Console.WriteLine("[frame " + session.frame + "] end, " + session.errors.Count + " errors");
		return session.errors.Count == 0 ? 0 : 1;
	}
}
