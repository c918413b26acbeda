/*
 * Holds an in-memory MIB tree that answers get and get-next lookups by OID. InitializeMibTree
 * builds the tree once from a root OID and a node list, and UpdateData replaces its table data.
 * The other methods all read _root, so InitializeMibTree must run first.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zentevik.Platform
{
    public class SnmpDataCache
    {
        private bool _isInitialized;

        private SnmpMibNode _root;

        public SnmpDataCache()
        {
        }

        /// <summary>
        /// Get varbind value from a given Oid
        /// </summary>
        /// <returns>null if not found</returns>
        public SnmpVarBind GetSnmpVarBind(SnmpOid requestOid)
        {
            // A missing OID still yields a varbind carrying the requested OID and an empty
            // SnmpValue, never null.
            if (_root.GetNode(requestOid, out SnmpMibNode node))
            {
                return new SnmpVarBind(node.Oid.ToString(), node.Data);
            }
            // device dont know
            return new SnmpVarBind(requestOid.ToString(), new SnmpValue());
        }
        public bool GetNextSnmpVarBind(SnmpOid requestOid, out SnmpVarBind vb)
        {
            vb = null;
            bool ret = _root.GetNextNode(requestOid, out SnmpMibNode node);
            if (ret)
            {
                vb = new SnmpVarBind(node.Oid.ToString(), node.Data);
            }
            return ret;
        }
        /// <summary>
        /// Only the first call builds the tree; later calls return at once, even with a different
        /// root or list.
        /// </summary>
        public void InitializeMibTree(string rootOid, List<SnmpMibNode> list)
        {
            if (_isInitialized)
                return;

            _root = new SnmpMibNode(rootOid, SnmpDefinitions.SnmpNodeTypeIndentify);
            foreach (var item in list)
            {
                _root.AddNode(item);
            }
            _root.CheckTableIndex();
            _root.CheckMibNodeReference();
            _isInitialized = true;
        }

        public void UpdateData(Dictionary<string, SnmpMibTableRowDataList> mibData)
        {
            _root.CleanupMibTableData();
            _root.LoadData(mibData);
        }

        public List<SnmpMibNode> GetDirectSubNodes(SnmpOid oid)
        {
            return _root.GetDirectSubNodes(oid);
        }
    }
}
