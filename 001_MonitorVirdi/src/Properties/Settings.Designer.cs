using System.Configuration;
namespace MonitorVirdi.Properties
{
	[global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0"), global::System.Diagnostics.DebuggerNonUserCode]
	internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
	{
		private static global::MonitorVirdi.Properties.Settings defaultInstance = (global::MonitorVirdi.Properties.Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new global::MonitorVirdi.Properties.Settings());

		public static global::MonitorVirdi.Properties.Settings Default
		{
			get
			{
				return global::MonitorVirdi.Properties.Settings.defaultInstance;
			}
		}
	}
}
