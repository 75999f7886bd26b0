using System;
using System.Collections.Generic;
using Unbroken.LaunchBox.Plugins;

namespace Caldafen.Bigbox.Utils.Fu;

/// <summary>
/// A LaunchBox/Bigbox cache folder beside the executing assembly, 
/// or within the current theme's plugin folder, 
/// that is specific to this executing assembly.
/// </summary>
internal class AssemblyCache
{
	private static readonly object STR_LOCK = new object();
	private static          AssemblyCache INSTANCE = null;


	private readonly string _name;
	private readonly string _path;

	private readonly Dictionary<string, string> _themePathMap;

	private AssemblyCache()
	{
		var assr = System.Reflection.Assembly.GetExecutingAssembly();

		// This is the simple assembly name: the text before the first comma of the full name.
		_name = assr.FullName.Split(',')[0];

		// A folder named after the assembly, placed beside the assembly's file.
		_path = $"{System.IO.Directory.GetParent(assr.Location).FullName}\\{_name}\\";

		_themePathMap = new Dictionary<string, string>(3);

		// currentTheme defaults to true, so this creates the theme folder, not the one beside the
		// assembly. It therefore needs the current theme from the plugin state.
		CreateCache(purge: false);
	}


	/// <summary>
	/// Gets this singleton instance.
	/// </summary>
	public static AssemblyCache Instance
	{
		get
		{
			lock (STR_LOCK)
			{
				if (INSTANCE == null)
				{
					INSTANCE = new AssemblyCache();
				}
			}
			return INSTANCE;
		}
	}


	/// <summary>
	/// Gets the name of the assembly this cache serves.
	/// </summary>
	public string Name
	{
		get { return _name; }
	}

	/// <summary>
	/// Gets the local storage file path of this cache.
	/// </summary>
	public string Path
	{
		get { return _path; }
	}

	/// <summary>
	/// Gets the local storage file path of this cache within the 
	/// current user theme.
	/// </summary>
	public string PathWithinCurrentTheme
	{
		get
		{
			var theme = PluginHelper.StateManager.BigBoxCurrentTheme;
			// Paths are cached per theme name, so switching themes yields that theme's own folder.
			if (_themePathMap.ContainsKey(theme))
			{
				return _themePathMap[theme];
			}
			else
			{
				// For example, theme "Alpha" gives <base>Themes\Alpha\Plugins\<name>\.
				var path = $"{AppDomain.CurrentDomain.BaseDirectory}Themes\\{theme}\\Plugins\\{_name}\\";
				_themePathMap[theme] = path;
				return path;
			}
		}
	}


	/// <summary>
	/// Creates the local storage folder; optionally the data is purged first.
	/// </summary>
	/// <param name="currentTheme">create cache in theme specific folders</param>
	/// <param name="purge">defaults to <c>false</c></param>
	/// <returns><c>true</c> if the folder does not exist and is built</returns>
	public bool CreateCache(bool currentTheme = true, bool purge = false)
	{
		var path = currentTheme ? PathWithinCurrentTheme : _path;
		// Because purging runs first, purge=true always rebuilds the folder and returns true.
		if (purge)
		{
			PurgeCache(currentTheme: currentTheme);
        }

		if (!System.IO.Directory.Exists(path))
		{
			System.IO.Directory.CreateDirectory(path);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Deletes the local storage folder and all its contents.
	/// </summary>
	/// <param name="currentTheme">simply an helper param</param>
	/// <returns><c>true</c> if the folder exists and is deleted</returns>
	public bool PurgeCache(bool currentTheme = true)
	{
		var path = currentTheme ? PathWithinCurrentTheme : _path;
		if (System.IO.Directory.Exists(path))
		{
			// The delete is recursive, so all files and subfolders are removed.
			System.IO.Directory.Delete(path, true);
			return true;
		}
		return false;
	}
}
