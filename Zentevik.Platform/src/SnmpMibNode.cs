using System.Collections.Generic;

namespace Zentevik.Platform
{
    /// <summary>
    /// A node of the local MIB tree that SnmpDataCache answers from. Its type is one of the
    /// SnmpDefinitions.SnmpNodeType values: an object answers with Data under its own OID; a
    /// column under a table entry answers for its cells, OID column.row, from the rows loaded
    /// into its table.
    /// </summary>
    public class SnmpMibNode
    {
        private readonly SnmpOid _oid;
        private readonly byte _nodeType;
        private SnmpValue _data = new SnmpValue();
        /// <summary>
        /// Kept in OID order, so that get-next walks them in order.
        /// </summary>
        private readonly List<SnmpMibNode> _subNodes = new List<SnmpMibNode>();
        /// <summary>
        /// A column's place in its table's rows, set by CheckTableIndex.
        /// </summary>
        private int _indexInTable = SnmpDefinitions.InvalidIndexInTable;
        /// <summary>
        /// The table a column belongs to, set by CheckMibNodeReference.
        /// </summary>
        private SnmpMibNode _table;
        private SnmpMibTableRowDataList _rows = new SnmpMibTableRowDataList();

        public SnmpMibNode(string oid, byte nodeType)
        {
            _oid = new SnmpOid(oid);
            _nodeType = nodeType;
        }

        public SnmpOid Oid
        {
            get
            {
                return _oid;
            }
        }

        public SnmpValue Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        /// <summary>
        /// Files the node under the deepest node whose OID starts its own.
        /// </summary>
        public void AddNode(SnmpMibNode node)
        {
            foreach (SnmpMibNode subNode in _subNodes)
            {
                if (subNode._oid.Compare(node._oid, out int[] _) > 0)
                {
                    subNode.AddNode(node);
                    return;
                }
            }
            int i = 0;
            while (i < _subNodes.Count && CompareOid(_subNodes[i]._oid.OID, node._oid.OID) < 0)
            {
                i++;
            }
            _subNodes.Insert(i, node);
        }

        /// <summary>
        /// Column n of a table entry reads item n - 1 of each row.
        /// </summary>
        public void CheckTableIndex()
        {
            foreach (SnmpMibNode subNode in _subNodes)
            {
                if (_nodeType == SnmpDefinitions.SnmpNodeTypeTableEntry && subNode._nodeType == SnmpDefinitions.SnmpNodeTypeTableColumn)
                {
                    int[] nodes = subNode._oid.OID;
                    subNode._indexInTable = nodes[nodes.Length - 1] - 1;
                }
                subNode.CheckTableIndex();
            }
        }

        public void CheckMibNodeReference()
        {
            CheckMibNodeReference(null);
        }

        private void CheckMibNodeReference(SnmpMibNode table)
        {
            if (_nodeType == SnmpDefinitions.SnmpNodeTypeTable)
            {
                table = this;
            }
            else if (_nodeType == SnmpDefinitions.SnmpNodeTypeTableColumn)
            {
                _table = table;
            }
            foreach (SnmpMibNode subNode in _subNodes)
            {
                subNode.CheckMibNodeReference(table);
            }
        }

        public void CleanupMibTableData()
        {
            if (_nodeType == SnmpDefinitions.SnmpNodeTypeTable)
            {
                _rows = new SnmpMibTableRowDataList();
            }
            foreach (SnmpMibNode subNode in _subNodes)
            {
                subNode.CleanupMibTableData();
            }
        }

        /// <summary>
        /// Each table takes the rows filed under its OID string, e.g. "1.3.6.1.2.1.2.2".
        /// </summary>
        public void LoadData(Dictionary<string, SnmpMibTableRowDataList> mibData)
        {
            if (_nodeType == SnmpDefinitions.SnmpNodeTypeTable && mibData.TryGetValue(_oid.ToString(), out SnmpMibTableRowDataList rows))
            {
                _rows = rows;
            }
            foreach (SnmpMibNode subNode in _subNodes)
            {
                subNode.LoadData(mibData);
            }
        }

        /// <summary>
        /// An object with exactly this OID, or a table cell, which comes back as a new object node.
        /// </summary>
        public bool GetNode(SnmpOid oid, out SnmpMibNode node)
        {
            node = null;
            int subNodeCount = _oid.Compare(oid, out int[] subNodes);
            if (subNodeCount == 0 && _nodeType == SnmpDefinitions.SnmpNodeTypeObject)
            {
                node = this;
                return true;
            }
            if (subNodeCount == 1 && HasCell(subNodes[0]))
            {
                node = CreateCell(subNodes[0]);
                return true;
            }
            if (subNodeCount > 0)
            {
                foreach (SnmpMibNode subNode in _subNodes)
                {
                    if (subNode.GetNode(oid, out node))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The first object or table cell, in OID order, whose OID comes after the given one.
        /// </summary>
        public bool GetNextNode(SnmpOid oid, out SnmpMibNode node)
        {
            node = null;
            if (_nodeType == SnmpDefinitions.SnmpNodeTypeObject && CompareOid(_oid.OID, oid.OID) > 0)
            {
                node = this;
                return true;
            }
            if (_table != null)
            {
                for (int row = 1; row <= _table._rows.Count; row++)
                {
                    if (HasCell(row) && CompareOid(_oid.CreateNewChildNode(row).OID, oid.OID) > 0)
                    {
                        node = CreateCell(row);
                        return true;
                    }
                }
            }
            foreach (SnmpMibNode subNode in _subNodes)
            {
                if (subNode.GetNextNode(oid, out node))
                {
                    return true;
                }
            }
            return false;
        }

        public List<SnmpMibNode> GetDirectSubNodes(SnmpOid oid)
        {
            if (_oid.Compare(oid))
            {
                return new List<SnmpMibNode>(_subNodes);
            }
            foreach (SnmpMibNode subNode in _subNodes)
            {
                if (subNode._oid.Compare(oid, out int[] _) >= 0)
                {
                    return subNode.GetDirectSubNodes(oid);
                }
            }
            return new List<SnmpMibNode>();
        }

        private bool HasCell(int row)
        {
            return _table != null && _indexInTable != SnmpDefinitions.InvalidIndexInTable &&
                   row >= 1 && row <= _table._rows.Count && _indexInTable < _table._rows[row - 1].Count;
        }

        private SnmpMibNode CreateCell(int row)
        {
            SnmpMibNode cell = new SnmpMibNode(_oid.CreateNewChildNode(row).ToString(), SnmpDefinitions.SnmpNodeTypeObject);
            cell._data = _table._rows[row - 1][_indexInTable];
            return cell;
        }

        /// <summary>
        /// OID order: arc by arc, and a prefix before the OIDs under it.
        /// </summary>
        private static int CompareOid(int[] oid1, int[] oid2)
        {
            for (int i = 0; i < oid1.Length && i < oid2.Length; i++)
            {
                if (oid1[i] != oid2[i])
                {
                    return oid1[i].CompareTo(oid2[i]);
                }
            }
            return oid1.Length.CompareTo(oid2.Length);
        }
    }
}
