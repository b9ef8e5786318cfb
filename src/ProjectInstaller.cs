/*
 * Install-time setup found by installer tooling through the RunInstaller attribute. It registers
 * the service under the name SSC, running as LocalSystem, with a display name and a description
 * that mentions port 8080.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Service_Status_Checker
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        // Dispose method to release resources
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Component initialization method
        private void InitializeComponent()
        {
            this.SVCProcess_Installer = new System.ServiceProcess.ServiceProcessInstaller();
            this.SVC_Installer = new System.ServiceProcess.ServiceInstaller();
            // 
            // SVCProcess_Installer
            // 
            this.SVCProcess_Installer.Account = ServiceAccount.LocalSystem;
            this.SVCProcess_Installer.Password = null;
            this.SVCProcess_Installer.Username = null;
            // 
            // SVC_Installer
            // 
            this.SVC_Installer.Description = "Service Status Checker \n SSC \n Port: 8080";
            this.SVC_Installer.DisplayName = "Ralnetra.org - SSC";
            this.SVC_Installer.ServiceName = "SSC";
            // 
            // Installers
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.SVCProcess_Installer,
            this.SVC_Installer});
        }
    

    // Components declaration
    private System.ComponentModel.IContainer components;
    private System.ServiceProcess.ServiceProcessInstaller SVCProcess_Installer;
    private System.ServiceProcess.ServiceInstaller SVC_Installer;
    }
}
