using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.VistALink;
using VBECS.Domain.RepositoryContracts;
using VBECS.VistALinkRepository.Repository;
using VBECS.VistALinkRepository.Services;

using renrelio.vbecs.DAL.VistALink.OpenLibrary;

namespace VBECS.VistALinkRepository.RepositoryConcrete
{
	/// <summary>
	/// An Accession Area Repository interface that is backed by a VistALink RPC
	/// connection to VistA.
	/// </summary>
	internal class AccessionAreaRepository : RepositoryBase, IAccessionAreaRepository
	{
		/// <summary>
		/// Sent to VistA exactly as written.
		/// </summary>
		private const string AccessionAreasLookupRpcName = "VBECS ACCESSION AREA LOOKUP";

		private readonly IVistAUserIdentity _context;

		/// <summary>
		/// Initializes a new instance of the <see cref="AccessionAreaRepository"/> class.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="tokenContainer"> Token container. </param>
		public AccessionAreaRepository(IUserContext context, RequestTokenContainer tokenContainer)
			: base(tokenContainer.SetNewToken)
		{
			// Only the VistA identity is kept. Its EndPoint is read on every call.
			this._context = context.VistAUserIdentity;
		}

		#region IAccessionAreaRepository Members

		/// <summary>
		/// Retrieves a list of accession areas from the repository.
		/// </summary>
		/// <returns>Collection of AccessionAreaDto objects.</returns>
		public IEnumerable<AccessionAreaDto> GetAccessionAreas()
		{
			// Send Rpc Request
			DataTable dt = LoadXmlStringIntoSingleDataTable(
				ExecuteRpc(this._context.EndPoint, AccessionAreasLookupRpcName, null, default(int?)));

			// This is an iterator, so the RPC runs only when enumeration starts, and again for
			// each new enumeration.
			foreach (DataRow dtRow in dt.Rows)
			{
				yield return AccessionAreaRepository.load(dtRow);
			}
		}

		private static AccessionAreaDto load(DataRow dtRow)
		{
			// Columns hold strings, so the id is parsed; for example "12" becomes 12. A
			// non-numeric value throws FormatException, and a missing column throws.
			return new AccessionAreaDto(Convert.ToInt32(dtRow["AccessionAreaId"]), dtRow["AccessionAreaName"].ToString());
		}
		#endregion

		#region Utility
		/// <summary>
		/// Loads the XML contained within a string into a <see cref="DataTable"/>.
		/// This method requires a DataSet with contains one and only one child <see cref="DataTable"/>,
		/// otherwise, it throws a <see cref="VistALinkException"/>.
		/// </summary>
		/// <param name="xmlString">XML string.</param>
		/// <returns><see cref="DataTable"/> from provided string.</returns>
		internal static DataTable LoadXmlStringIntoSingleDataTable(string xmlString)
		{
			// Calls in this class bind to these static copies, which hide the ones in
			// RepositoryBase. The same rules apply.
			if (xmlString == null)
			{
				throw new ArgumentNullException("xmlString");
			}

			DataSet ds = LoadXmlStringIntoDataSet(xmlString);

			if (ds.Tables.Count == 0)
			{
				return new DataTable();
			}
			// More than one inferred table means the reply has an unexpected shape.
			if (ds.Tables.Count != 1)
			{
				throw new VistALinkException("Invalid data received from VistA.");
			}

			DataTable returnTable = ds.Tables[0];
			// Detached so the table can be added to another DataSet.
			ds.Tables.RemoveAt(0);

			return returnTable;
		}

		/// <summary>
		/// Loads the XML string into a DataSet.
		/// </summary>
		/// <param name="xmlString">XML string.</param>
		internal static DataSet LoadXmlStringIntoDataSet(string xmlString)
		{
			if (xmlString == null)
			{
				throw new ArgumentNullException("xmlString");
			}
			
			DataSet ds = new DataSet();
			
			ds.ReadXml(new StringReader(xmlString), XmlReadMode.InferSchema);

			return ds;
		}

		#endregion

		#region IAccessionAreaRepository Implementation

		public void AddAccessionAreas(IEnumerable<AccessionAreaDto> areas)
		{
			// This repository only reads from VistA.
			throw new NotSupportedException();
		}

		#endregion
	}
}
