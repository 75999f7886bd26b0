/*
 * A Big Box theme element that lets a theme block individual navigation inputs. Six boolean
 * dependency properties, all false by default and settable from XAML, are each read by the
 * matching On* handler and returned directly, so a property set to true makes that handler report
 * its input as handled. Enter and Escape always return false, and selection changes are ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Data;

namespace Caldafen.Bigbox.Plugins
{
	public class InputBlocker : UserControl, IBigBoxThemeElementPlugin
	{
		///  --------------------------------------------------
		///  Method: Attribute Dependency Properties
		///  --------------------------------------------------
		///  Desc: Define dependency properties for the XAML attributes.
		///  --------------------------------------------------
		public bool BlockDown
		{
			// Each wrapper reads and writes only through the dependency property system, so XAML
			// setters, styles and bindings all take effect.
			get { return (bool)GetValue(BlockDownProperty); }
			set { SetValue(BlockDownProperty, value); }
		}

		public bool BlockLeft
		{
			get { return (bool)GetValue(BlockLeftProperty); }
			set { SetValue(BlockLeftProperty, value); }
		}

		public bool BlockPageDown
		{
			get { return (bool)GetValue(BlockPageDownProperty); }
			set { SetValue(BlockPageDownProperty, value); }
		}

		public bool BlockPageUp
		{
			get { return (bool)GetValue(BlockPageUpProperty); }
			set { SetValue(BlockPageUpProperty, value); }
		}
		
		public bool BlockRight
		{
			get { return (bool)GetValue(BlockRightProperty); }
			set { SetValue(BlockRightProperty, value); }
		}
		
		public bool BlockUp
		{
			get { return (bool)GetValue(BlockUpProperty); }
			set { SetValue(BlockUpProperty, value); }
		}

		/// <summary>
		/// The registered names must match the wrapper properties for XAML to resolve them; a false
		/// default means nothing is blocked unless the theme sets it.
		/// </summary>
		public static readonly DependencyProperty BlockDownProperty = DependencyProperty.Register("BlockDown", typeof(bool), typeof(InputBlocker), new FrameworkPropertyMetadata(false));
		public static readonly DependencyProperty BlockLeftProperty = DependencyProperty.Register("BlockLeft", typeof(bool), typeof(InputBlocker), new FrameworkPropertyMetadata(false));
		public static readonly DependencyProperty BlockPageDownProperty = DependencyProperty.Register("BlockPageDown", typeof(bool), typeof(InputBlocker), new FrameworkPropertyMetadata(false));
		public static readonly DependencyProperty BlockPageUpProperty = DependencyProperty.Register("BlockPageUp", typeof(bool), typeof(InputBlocker), new FrameworkPropertyMetadata(false));
		public static readonly DependencyProperty BlockRightProperty = DependencyProperty.Register("BlockRight", typeof(bool), typeof(InputBlocker), new FrameworkPropertyMetadata(false));
		public static readonly DependencyProperty BlockUpProperty = DependencyProperty.Register("BlockUp", typeof(bool), typeof(InputBlocker), new FrameworkPropertyMetadata(false));




		/// ***************************************
		/// Constructors and Constructor Helpers
		/// ***************************************

		public InputBlocker() : base() {}




		/// ***************************************
		/// Bigbox plugin methods
		/// ***************************************

		public bool OnDown(bool held) { return BlockDown; }
		
		/// <summary>
		/// The held flag is ignored, so a key held down is blocked exactly as a single press is.
		/// </summary>
		public bool OnLeft(bool held) { return BlockLeft; }
		
		public bool OnPageDown() { return BlockPageDown; }

		public bool OnPageUp() { return BlockPageUp; }

		public bool OnRight(bool held) { return BlockRight; }
		
		public bool OnUp(bool held) { return BlockUp; }
		
		/// <summary>
		/// Enter and Escape are never blocked, whatever the properties are set to.
		/// </summary>
		public bool OnEnter() { return false; }
		
		public bool OnEscape() { return false; }

		public void OnSelectionChanged(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game) {/*intentionally unused*/}

	}

}
