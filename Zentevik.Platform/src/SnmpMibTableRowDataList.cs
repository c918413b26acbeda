using System.Collections.Generic;

namespace Zentevik.Platform
{
    /// <summary>
    /// The rows of one MIB table, numbered from 1 in list order; each row holds its column values
    /// in column order, so column n of the table is item n - 1.
    /// </summary>
    public class SnmpMibTableRowDataList : List<List<SnmpValue>>
    {
    }
}
