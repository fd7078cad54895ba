/*
 * Builds a settings dictionary keyed by Window property names: startup location, style, title and
 * resize mode. The defaults are centered, three-D border, empty title and resizable.
 */
using System.Collections.Generic;
using System.Windows;

namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
	public static class PopupsHelper
	{
		public static Dictionary<string, object> GetDialogSettings(string title = "", WindowStyle style = WindowStyle.ThreeDBorderWindow, WindowStartupLocation location = WindowStartupLocation.CenterScreen, ResizeMode resize = ResizeMode.CanResize)
		{
			var settings = new Dictionary<string, object>();
			settings.Add("WindowStartupLocation", location);
			settings.Add("WindowStyle", style);
			settings.Add("Title", title);
			settings.Add("ResizeMode", resize);
			return settings;
		}
	}
}
