/*
 * Contract with CreateLock and ReleaseLock calls, both taking no arguments.
 */
namespace VBECS.Contract.Interfaces
{
    public interface ILockingManager
    {
        void CreateLock();

        void ReleaseLock();
    }
}
