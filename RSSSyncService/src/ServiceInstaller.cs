/*
 * Registers the program as an automatically started Windows service when the installer tool
 * processes this assembly; RunInstaller(true) is what makes the tool pick up this class.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace com.ellerix.rss.activesync
{
	[RunInstaller(true)]
	public class ServiceInstaller : System.Configuration.Install.Installer
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Null credentials with the default User account make installation prompt for one.
		/// </summary>
		private ServiceProcessInstaller serviceProcessInstaller1;
		public System.ServiceProcess.ServiceInstaller serviceInstaller1;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		// InitializeComponent - install parts from .NET service architecture
		private void InitializeComponent()
		{
			this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
			this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
			// serviceProcessInstaller1
			this.serviceProcessInstaller1.Password = null;
			this.serviceProcessInstaller1.Username = null;
			// serviceInstaller1
			this.serviceInstaller1.Description = "PocketPC Synchronization Service for ReallySimpleSnagger";
			this.serviceInstaller1.DisplayName = "ReallySimpleSnagger ActiveSync Service";
			this.serviceInstaller1.ServiceName = "ReallySimpleSnagger ActiveSync Service";
			this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
																					  this.serviceProcessInstaller1,
																					  this.serviceInstaller1});
		}

		public ServiceInstaller()
		{
			InitializeComponent();
		}
	}
}
