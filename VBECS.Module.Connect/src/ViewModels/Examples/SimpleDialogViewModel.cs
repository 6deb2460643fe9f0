using Prism.Mvvm;

namespace VBECS.Module.Connect.ViewModels.Examples
{
    /// <summary>
    /// The view model of the example view SimpleDialogView (it binds nothing)
    /// </summary>
    public class SimpleDialogViewModel : BindableBase
    {
    }
}
