/*
 * Collects what a service call reports besides its result. It holds at most one business exception
 * and grows lists of warnings and client notices. Callers fill it through the Add methods and read
 * it through the getters and the HasException and HasWarning flags.
 */
using System.Collections.Generic;

namespace VBECS.Common2.Message
{
    /// <summary>
    /// The outcome of a service call besides its result: the business exception that failed it, the warnings and the client notices.
    /// </summary>
    public class Response
    {
        private readonly List<BusinessWarning> _businessWarnings = new List<BusinessWarning>();
        private readonly List<ClientNotice> _clientNotices = new List<ClientNotice>();

        public BusinessException BusinessException { get; private set; }
        public bool HasException => BusinessException != null;

        /// <summary>
        /// Exposes the backing list directly rather than a copy, so items added later also appear
        /// to anyone still holding this enumerable.
        /// </summary>
        public IEnumerable<BusinessWarning> BusinessWarnings => _businessWarnings;
        public bool HasWarning => _businessWarnings.Count > 0;

        public IEnumerable<ClientNotice> ClientNotices => _clientNotices;

        /// <summary>
        /// Replaces any exception set before. Passing null clears it, which makes HasException
        /// false again.
        /// </summary>
        public void AddBusinessException(BusinessException businessException)
        {
            BusinessException = businessException;
        }

        /// <summary>
        /// Appends rather than replaces, and keeps duplicates. A null sequence is ignored, so
        /// calling twice with two warnings each gives four.
        /// </summary>
        public void AddBusinessWarnings(IEnumerable<BusinessWarning> businessWarnings)
        {
            if (businessWarnings != null)
                _businessWarnings.AddRange(businessWarnings);
        }

        /// <summary>
        /// Same rules as warnings: appends, keeps duplicates and ignores null. There is no flag for
        /// notices, so callers check whether the sequence is empty.
        /// </summary>
        public void AddClientNotices(IEnumerable<ClientNotice> clientNotices)
        {
            if (clientNotices != null)
                _clientNotices.AddRange(clientNotices);
        }
    }
}
