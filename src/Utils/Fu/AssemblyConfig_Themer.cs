/*
 * Maps LaunchBox metadata values (categories, emulators, ESRB ratings, genres, play modes and
 * platforms) to theme values read from the appSettings of a config file beside the executing
 * assembly. The lazily built singleton fills six upper-cased lookup maps once, in its constructor,
 * by way of LoadConfigFromDisk and GetAssemblyConfiguration. If the config file is missing, it is
 * first written from an embedded resource. After that the maps are only read, and each Resolve
 * method does a case-insensitive lookup that yields null for a null or unknown input.
 */
using System;
using System.Collections.Generic;

namespace Caldafen.Bigbox.Utils.Fu;

/// <summary>
/// <see cref="Themer"/> plugin's settings and configuration.
/// </summary>
// we use a singleton because we don't want the instanced to construct every time `LaunchBox` requests it
// we want to control the initialization of the object
internal class AssemblyConfig_Themer
{
	private static readonly object STR_LOCK = new object();
    private static          AssemblyConfig_Themer INSTANCE = null;


	/// <summary>
	/// Each map is keyed by a cleaned, upper-cased metadata value and holds the theme value taken
	/// from the setting key.
	/// </summary>
	private readonly Dictionary<string, string> _map_Categories;
	private readonly Dictionary<string, string> _map_Emulator;
	private readonly Dictionary<string, string> _map_GameEsrbRatings;
	private readonly Dictionary<string, string> _map_GameGenres;
	private readonly Dictionary<string, string> _map_GamePlayModes;
	private readonly Dictionary<string, string> _map_Platforms;

	/// <summary>
	/// This private constructor creates the object with values from the local 
	/// config file _aside_ the executing assembly.
	/// </summary>
	private AssemblyConfig_Themer()
	{
		_map_Categories = new Dictionary<string, string>();
		_map_Emulator = new Dictionary<string, string>();
		_map_GameEsrbRatings = new Dictionary<string, string>();
		_map_GameGenres = new Dictionary<string, string>();
		_map_GamePlayModes = new Dictionary<string, string>();
		_map_Platforms = new Dictionary<string, string>();

		LoadConfigFromDisk();
	}


	/// <summary>
	/// Gets this singleton instance.
	/// </summary>
	public static AssemblyConfig_Themer Instance
	{
		get
		{
            // The lock stops two threads from both building an instance and loading the config
            // twice.
            lock (STR_LOCK)
            {
				if (INSTANCE == null)
				{
					INSTANCE = new AssemblyConfig_Themer();
				}
			}
			return INSTANCE;
		}
	}


	// resolve methods
	public string ResolveEmulator(string emulator)
	{
		if (emulator == null) return null;

		// Upper-casing matches the keys stored by LoadConfigFromDisk, so "arcade" and "Arcade"
		// resolve alike.
		var str = emulator.ToUpper();
		return (!_map_Emulator.ContainsKey(str))
				? null
				: _map_Emulator[str];
	}

	public string ResolveGameEsrbRating(string rating)
	{
		if (rating == null) return null;

		var str = rating.ToUpper();
		return (!_map_GameEsrbRatings.ContainsKey(str))
				? null
				: _map_GameEsrbRatings[str];
	}

	public string ResolveGameGenre(string genre)
	{
		if (genre == null) return null;

		var str = genre.ToUpper();
		return (!_map_GameGenres.ContainsKey(str))
				? null
				: _map_GameGenres[str];
	}

	public string ResolveGamePlayMode(string mode)
	{
		if (mode == null) return null;

		var str = mode.ToUpper();
		return (!_map_GamePlayModes.ContainsKey(str))
				? null
				: _map_GamePlayModes[str];
	}

	public string ResolvePlatform(string platform)
	{
		if (platform == null) return null;

		var str = platform.ToUpper();
		return (!_map_Platforms.ContainsKey(str))
				? null
				: _map_Platforms[str];
	}

	public string ResolvePlatformCategory(string category)
	{
		if (category == null) return null;

		var str = category.ToUpper();
		return (!_map_Categories.ContainsKey(str))
				? null
				: _map_Categories[str];
	}


	// private methods
	private System.Configuration.Configuration GetAssemblyConfiguration()
	{
		var assemblyExe = System.Reflection.Assembly.GetExecutingAssembly();

		// get config file
		var cfg = System.Configuration.ConfigurationManager.OpenExeConfiguration(assemblyExe.Location);
		// OpenExeConfiguration on the assembly path names a file beside it with ".config"
		// appended; when that file does not exist, the embedded default is copied there.
		if (!System.IO.File.Exists(cfg.FilePath))
		{
			using (var ms = new System.IO.MemoryStream())
			{
				var name = assemblyExe.FullName.Split(',')[0];
				// The manifest resource name is the assembly's simple name, the part of FullName
				// before the first comma, followed by the resource folder path.
				var path = $"{name}.Resources.Config.Themer.config";
				using (var s = assemblyExe.GetManifestResourceStream(path))
				{
					// Without the resource, no file is written and the configuration opened
					// earlier is returned as it is.
					if (s != null)
					{
						s.CopyTo(ms);
						using (var fs = new System.IO.FileStream(cfg.FilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
						{
							ms.WriteTo(fs);
						}
						// reload
						cfg = System.Configuration.ConfigurationManager.OpenExeConfiguration(assemblyExe.Location);
					}
				}
			}
		}
		return cfg;
	}

	private void LoadConfigFromDisk()
	{
		var cfg = GetAssemblyConfiguration();

		foreach (var key in cfg.AppSettings.Settings.AllKeys)
		{
			// Each key is split at its first dot, so "Game-Genre.Shooter" gives the group
			// "Game-Genre" and the theme value "Shooter"; a group matching none of the six names
			// below is ignored.
			var group = key.Substring(0, key.IndexOf('.'));
			var themeValue = key.Substring(key.IndexOf('.') + 1);

			var dirtyVals = cfg.AppSettings.Settings[key].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			// need to trim and remove superfluous characters for the setting to match LaunchBox meta
			for (int i = 0; i < dirtyVals.Length; i++)
			{
				// A value "Beat_em_Up , Fighting" splits into two entries that become "Beat em Up"
				// and "Fighting", later stored as "BEAT EM UP" and "FIGHTING".
				dirtyVals[i] = dirtyVals[i].Trim().Replace('_', ' ');
			}

			if (group == "Category")
			{
				foreach (var cleanVal in dirtyVals)
				{
					// Only the first mapping of a metadata value is kept: if two keys list the
					// same value, the key enumerated first wins.
					if (!_map_Categories.ContainsKey(cleanVal.ToUpper()))
					{
						_map_Categories[cleanVal.ToUpper()] = themeValue;
					}
				}
			}
			else if (group == "Emulator")
			{
				foreach (var cleanVal in dirtyVals)
				{
					if (!_map_Emulator.ContainsKey(cleanVal.ToUpper()))
					{
						_map_Emulator[cleanVal.ToUpper()] = themeValue;
					}
				}
			}
			else if (group == "Game-EsrbRating")
			{
				foreach (var cleanVal in dirtyVals)
				{
					if (!_map_GameEsrbRatings.ContainsKey(cleanVal.ToUpper()))
					{
						_map_GameEsrbRatings[cleanVal.ToUpper()] = themeValue;
					}
				}
			}
			else if (group == "Game-Genre")
			{
				foreach (var cleanVal in dirtyVals)
				{
					if (!_map_GameGenres.ContainsKey(cleanVal.ToUpper()))
					{
						_map_GameGenres[cleanVal.ToUpper()] = themeValue;
					}
				}
			}
			else if (group == "Game-PlayMode")
			{
				foreach (var cleanVal in dirtyVals)
				{
					if (!_map_GamePlayModes.ContainsKey(cleanVal.ToUpper()))
					{
						_map_GamePlayModes[cleanVal.ToUpper()] = themeValue;
					}
				}
			}
			else if (group == "Platform")
			{
				foreach (var cleanVal in dirtyVals)
				{
					if (!_map_Platforms.ContainsKey(cleanVal.ToUpper()))
					{
						_map_Platforms[cleanVal.ToUpper()] = themeValue;
					}
				}
			}
		}
	}
}
