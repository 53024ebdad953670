using UnityEngine;
using System;
using System.Collections.Generic;

public class CommandLine
{
	private class Arguments
	{
		public Arguments(string[] args)
		{
			// Each switch goes into exactly one set: options if a non-switch value follows it,
			// flags otherwise.
			ReadOptions( args );
			ReadFlags( args );
		}

		// get an option and return value as a string
		//options are in the format -name value
		public string GetOption( string name)
		{
			if (options.ContainsKey(SanitizeSwitch(name)))
			{
				return options[SanitizeSwitch(name)];
			}

			return null;
		}
		
		// get a flag and see if it's preset
		// flags are in the format -flagname
		public bool GetFlag( string name )
		{
			return flags.Contains(SanitizeSwitch( name ));
		}

		private void ReadOptions( string[] args )
		{
			for (int i = 0; i < args.Length; i++)
			{
				string name = args[i];
				
				// if arg is an option add keys and values to our dictionary
				if (IsSwitch(name))
				{
					// is this the last argument?
					bool isLast = i == args.Length - 1;
					
					// add valid option switch
					if (!isLast && !IsSwitch(args[i + 1]))
					{
						// If an option is repeated, the last value wins.
						options[SanitizeSwitch(name)] = args[i + 1];
					}
				}
			}
		}

	    private void ReadFlags( string[] args )
		{
			for (int i = 0; i < args.Length; i++)
			{
				string name = args[i];
				
				// if arg is the flag, set it
				if (IsSwitch(name))
				{
					// is this the last argument?
					bool isLast = i == args.Length - 1;
					if(isLast || IsSwitch(args[i + 1]))
					{
						flags.Add(SanitizeSwitch(name));
					}
				}
			}	
		}

		bool IsSwitch( string arg)
		{
			// Any argument starting with a dash is a switch, so a negative number like -5 can
			// never be an option value.
			return arg.StartsWith("-");
		}
		
		string SanitizeSwitch( string arg )
		{
			// Dashes are trimmed from both ends, so -name, --name and name- all map to name.
			return arg.Trim(new char[] { '-' });
		}

		private Dictionary<string, string> options = new Dictionary<string, string>();
		private HashSet<string> flags = new HashSet<string>();
	}


	/// <summary>
	/// Parsed once when the type is initialised. The first argument is the executable path, which
	/// is ignored unless it starts with a dash.
	/// </summary>
	private static Arguments args = new Arguments(Environment.GetCommandLineArgs());

    public static string GetOption( string name)
    {
	   return args.GetOption(name);
    }

    public static string GetGameOption( string name)
    {
       // GetGameOption("Level") looks up -gameLevel.
       return args.GetOption("game" + name);
    }

    public static bool GetFlag( string name )
    {
	   return args.GetFlag(name);
    }
}
