/*
 * Starts the WPF application: it upgrades saved user settings once, parses the command line into
 * the shared static arguments and, if parsing fails, exits with code -1. Holding Ctrl alone at
 * launch turns on production mode.
 */
namespace DRATEVEX.BaseMeter.View
{
	using DRATEVEX.BaseMeter.View.Properties;
	using SOLSALIA.Metering.LMN.BaseMeter.Utils;
	using System;
	using System.Resources;
	using System.Windows;
	using System.Windows.Markup;

	using CommandLine;
	using CommandLine.Text;

	using CommandLineParser = CommandLine.Parser;

	/// <summary>
	///     Interaction-Logik von "App.xaml"
	/// </summary>
	public partial class App : Application
	{
		public static CommandLineArguments Arguments = new CommandLineArguments();

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Application.Startup" /> event.
		/// </summary>
		/// <param name="e">A <see cref="T:System.Windows.StartupEventArgs" /> that contains the event data.</param>
		protected override void OnStartup(StartupEventArgs e)
		{
			UpgradeSettings();
			// The factory hands back the shared Arguments instance, so it is filled in place. Any
			// result other than Parsed, including help or version output, counts as failure.
			if (CommandLineParser.Default.ParseArguments(() => Arguments, e.Args).Tag != ParserResultType.Parsed)
			{
				this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
				// base.OnStartup is skipped, so the Startup event never fires.
				this.Shutdown(-1);
			}
			else
			{
				// Equality is exact, so Ctrl together with Shift or Alt does not match.
				if(System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
				{
					Arguments.ProductionMode = true;
				}
				base.OnStartup(e);
			}
		}

		private void UpgradeSettings()
		{
			// Any exception is swallowed and startup goes on with the current settings.
			try
			{
				if (DRATEVEX.BaseMeter.View.Properties.Settings.Default.CallUpgrade)
				{
					DRATEVEX.BaseMeter.View.Properties.Settings.Default.Upgrade();
					// The flag is cleared and saved so the upgrade runs only once.
					DRATEVEX.BaseMeter.View.Properties.Settings.Default.CallUpgrade = false;
					DRATEVEX.BaseMeter.View.Properties.Settings.Default.Save();
				}
			}
			catch (Exception)
			{
			}
		}
	}

	public static class BaseMeterDeviceType
	{
		public static DeviceClass DeviceClass;
		public static bool IsBz = true;
	}

}
