/*
 * Something that can be refreshed, with CanRefresh reporting whether Refresh is available.
 */
namespace VBECS.Contract.Interfaces
{
    public interface IRefresh
    {
        void Refresh();
        bool CanRefresh();
    }
}
