using System.Windows;

namespace VBECS.Admin
{
    /// <summary>
    /// The administrator client: runs the bootstrapper, which shows the shell
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new Bootstrapper().Run();
        }
    }
}
