// The start: stands in for the Unity player, which loads the game's scene and runs it.
using System;
using System.Globalization;

/// <summary>
/// The start: builds the scene, runs it, and takes a player's actions as lines on standard input:
///   press &lt;object&gt; &lt;method&gt; [arg]   tap the screen where it calls object's method (with its argument)
///   back                             press the device's back key
///   wait &lt;seconds&gt;                   let game time pass (in the background: wall-clock time)
///   background | foreground          send the app to the background and back
///   print [object]                   the texts the screen shows under object (all when omitted)
///   quit                             the app pauses, saves and quits (end of input does the same)
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		var runner = new GameRunner();
		runner.Start();

		string line;
		while ((line = Console.In.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				continue;
			var parts = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			var rest = parts.Length > 1 ? parts[1].Trim() : string.Empty;
			try
			{
				switch (parts[0].ToLowerInvariant())
				{
					case "press":
					{
						var p = rest.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
						if (p.Length < 2)
							throw new ArgumentException("usage: press <object> <method> [arg]");
						runner.Press(p[0], p[1], p.Length > 2 ? p[2] : null);
						break;
					}
					case "back":
						runner.Back();
						break;
					case "wait":
						runner.Wait(float.Parse(rest, CultureInfo.InvariantCulture));
						break;
					case "background":
						runner.Background();
						break;
					case "foreground":
						runner.Foreground();
						break;
					case "print":
						Console.Out.Write(runner.Print(rest.Length > 0 ? rest : null));
						Console.Out.Flush();
						break;
					case "quit":
						runner.Quit();
						return 0;
					default:
						throw new ArgumentException("unknown command: " + parts[0]);
				}
			}
			catch (Exception ex) when (ex is ArgumentException || ex is FormatException)
			{
				Console.Error.WriteLine("error: " + ex.Message);
			}
		}
		runner.Quit();
		return 0;
	}
}
