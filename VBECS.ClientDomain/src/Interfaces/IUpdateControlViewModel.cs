namespace VBECS.ClientDomain.Interfaces
{
    /// <summary>
    /// An editor on a page: its state flags and the reset of its unsaved change
    /// </summary>
    public interface IUpdateControlViewModel
    {
        /// <summary>
        /// The editor's action is running
        /// </summary>
        bool IsBusy { get; }

        /// <summary>
        /// The editor holds a change that is not saved
        /// </summary>
        bool IsDirty { get; }

        /// <summary>
        /// The editor keeps the other editors from running their actions
        /// </summary>
        bool IsExclusive { get; }

        /// <summary>
        /// Drops the unsaved change
        /// </summary>
        void Reset();
    }
}
