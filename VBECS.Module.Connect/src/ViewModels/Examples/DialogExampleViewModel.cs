using Prism.Mvvm;

namespace VBECS.Module.Connect.ViewModels.Examples
{
    /// <summary>
    /// The view model of the example view DialogExampleView (it binds nothing)
    /// </summary>
    public class DialogExampleViewModel : BindableBase
    {
    }
}
