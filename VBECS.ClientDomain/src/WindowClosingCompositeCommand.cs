/*
 * Distinct CompositeCommand type that CommandsEnabledBase instances register their window-closing
 * checks with.
 */
using Prism.Commands;

namespace VBECS.ClientDomain
{
    public class WindowClosingCompositeCommand : CompositeCommand
    {
        public WindowClosingCompositeCommand()
        { }
    }
}
