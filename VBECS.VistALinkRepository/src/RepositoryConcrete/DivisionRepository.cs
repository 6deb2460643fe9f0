/*
 * Reads the VistA division list by running the division lookup RPC and mapping each row of the
 * single returned table to a code and name pair. Inserting divisions is refused with
 * NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.VistALink;
using VBECS.Domain.RepositoryContracts;
using VBECS.VistALinkRepository.Repository;
using VBECS.VistALinkRepository.Services;


namespace VBECS.VistALinkRepository.RepositoryConcrete {
    class DivisionRepository : RepositoryBase, IVistaDivisionRepository {

        private const string DivisionsLookupRpcName = "VBECS DIVISION LOOKUP";
        private readonly IVistAUserIdentity _context;


        public DivisionRepository(IUserContext context, RequestTokenContainer tokenContainer) : base(tokenContainer.SetNewToken) {
            _context = context.VistAUserIdentity;
        }

        /// <summary>
        /// As an iterator, this runs the RPC only when enumeration starts, and again on each new
        /// enumeration. A reply with no table yields no divisions.
        /// </summary>
        public IEnumerable<VistaDivisionDto> GetDivisions() {
            var dt = LoadXmlStringIntoSingleDataTable(ExecuteRpc(_context.EndPoint, DivisionsLookupRpcName));
            
            foreach (DataRow dtRow in dt.Rows) {
                yield return load(dtRow);
            }
        }

        public void AddDivisions(IEnumerable<VistaDivisionDto> divisions) {
            throw new NotImplementedException("VistALink repository doesn't support divisions insertion");
        }

        private static VistaDivisionDto load(DataRow dtRow) {
            // Convert.ToString turns a DBNull cell into an empty string rather than null.
            return new VistaDivisionDto(Convert.ToString(dtRow["divisionCode"]), Convert.ToString(dtRow["DivisionName"]));
        }
    }
}
