using System.Windows.Controls;

namespace renrelio.vbecs.Control.Controls
{
    /// <summary>
    /// The list box of the client's item lists (navigation buttons, divisions)
    /// </summary>
    public class TopItemsListBox : ListBox
    {
    }
}
