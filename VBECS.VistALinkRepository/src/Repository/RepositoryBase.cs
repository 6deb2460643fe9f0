/*
 * Gives VistA repositories a common way to run a named RPC through the process-wide broker manager
 * and to turn the XML reply into ADO.NET tables. Each subclass passes a token callback to the
 * constructor. Every RPC hands that callback to the broker manager, so the refreshed token reaches
 * the caller's request.
 */
using System;
using System.Data;
using System.IO;
using VBECS.VistALinkRepository.Services;
using renrelio.vbecs.DAL.VistALink.OpenLibrary;
using VBECS.Shared.Contracts;
using VBECS.Shared.Contracts.VistALink;
using VBECS.Domain.Repository;


namespace VBECS.VistALinkRepository.Repository {
    abstract class RepositoryBase : IRepository {
        /// <summary>
        /// Called by the broker manager with each new token after an RPC. Both repositories here
        /// pass RequestTokenContainer.SetNewToken.
        /// </summary>
        private readonly Action<String> _setToken;

        protected RepositoryBase(Action<String> setToken) {
            _setToken = setToken;
        }

        // This function is case sensitive to rpcRequestName.
        public string ExecuteRpc(IVbecsEndPoint endPoint, String rpcRequestName,
            Action<IRpcRequestParameters> addParametersCallback = null, Int32? timeout = null) {

            return BrokerManager.Instance().ExecuteRpc(_setToken, endPoint, rpcRequestName, addParametersCallback, timeout);
        }

        /// <summary>
        /// Zero inferred tables yields an empty DataTable, and two or more raise
        /// VistALinkException. With exactly one, the table is taken out of its DataSet and
        /// returned.
        /// </summary>
        protected static DataTable LoadXmlStringIntoSingleDataTable(String xmlString) {
            if (xmlString == null) {
                throw new ArgumentNullException("xmlString");
            }

            var dataSet = LoadXmlStringIntoDataSet(xmlString);
            if (dataSet.Tables.Count == 0) {
                return new DataTable();
            }
            if (dataSet.Tables.Count != 1) {
                throw new VistALinkException("Invalid data received from VistA.");
            }
            var dt = dataSet.Tables[0];
            // A DataTable can belong to only one DataSet, so detaching it lets the caller add it
            // to another set.
            dataSet.Tables.RemoveAt(0);
            return dt;
        }

        protected static DataSet LoadXmlStringIntoDataSet(String xmlString) {
            if (xmlString == null) {
                throw new ArgumentNullException("xmlString");
            }

            var dataSet = new DataSet();
            // InferSchema builds tables from the element shape. Nested elements become child
            // tables linked by relations, which UserRepository walks.
            dataSet.ReadXml(new StringReader(xmlString), XmlReadMode.InferSchema);

            return dataSet;
        }
    }
}
