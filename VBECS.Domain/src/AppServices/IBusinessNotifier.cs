/*
 * Collects a service call's warnings and client notices in two in-memory lists, in the order the
 * Add methods are called. The Has properties tell whether a list holds anything, and the Retrieve
 * methods hand out copies of the lists.
 */
using System.Collections.Generic;
using VBECS.Common2.Message;

namespace VBECS.Domain.AppServices
{
    /// <summary>
    /// Collects the warnings and client notices of one service call for its response
    /// </summary>
    public interface IBusinessNotifier
    {
        bool HasWarnings { get; }

        bool HasClientNotices { get; }

        void AddWarning(BusinessWarningEnum type, string message);

        void AddClientNotice(ClientNoticeEnum type, string value);

        IEnumerable<BusinessWarning> RetrieveWarnings();

        IEnumerable<ClientNotice> RetrieveClientNotices();
    }

    public class BusinessNotifier : IBusinessNotifier
    {
        private readonly List<BusinessWarning> _warnings = new List<BusinessWarning>();
        private readonly List<ClientNotice> _clientNotices = new List<ClientNotice>();

        public bool HasWarnings => _warnings.Count > 0;

        public bool HasClientNotices => _clientNotices.Count > 0;

        public void AddWarning(BusinessWarningEnum type, string message)
        {
            _warnings.Add(new BusinessWarning(type, message));
        }

        public void AddClientNotice(ClientNoticeEnum type, string value)
        {
            _clientNotices.Add(new ClientNotice(type, value));
        }

        public IEnumerable<BusinessWarning> RetrieveWarnings()
        {
            // ToArray hands out a snapshot: warnings added after this call do not show in the
            // sequence already returned, and callers cannot add to the list through it.
            return _warnings.ToArray();
        }

        public IEnumerable<ClientNotice> RetrieveClientNotices()
        {
            return _clientNotices.ToArray();
        }
    }
}
