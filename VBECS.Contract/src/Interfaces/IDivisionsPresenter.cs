/*
 * Supplies the divisions asynchronously as a list of IDivision items.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VBECS.Contract.Interfaces
{
    public interface IDivisionsPresenter
    {
        Task<IList<IDivision>> GetDivisionsAsync();
    }
}
