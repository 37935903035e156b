/*
 * Static SQLite data-access helpers that work on any table by name and hand rows back as
 * string-keyed dictionaries in which DBNull becomes null. Reads either open a connection from the
 * SQLiteConn singleton per call, or go through its getDataTable with SQL built from raw where,
 * order-by and limit fragments. Writes first read and cache the table's column schema and keep
 * only the caller keys that match a column, ignoring case. They then either run parameterized
 * insert and update commands or return literal SQL text for later execution. getSeqNo advances a
 * per-session counter in the offline session table inside a transaction.
 */
namespace lanrinia.DAO
{
    using Common;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Text;

    public sealed class BaseDAO
    {
        /// <summary>
        /// Table names for the table argument of the methods below; they are spliced into SQL
        /// unquoted, and getSeqNo uses OFFLINE_SESSION directly.
        /// </summary>
        public static string PRODUCT_TYPE = "ProductType";
        public static string PRODUCT_INFO = "ProductInfo";
        public static string MEMBER = "Member";
        public static string MEMBER_LEVEL = "MemberLevel";
        public static string USER = "User";
        public static string ORDER_INFO = "OrderInfo";
        public static string ORDER_ITEM = "OrderItem";
        public static string OFFLINE_SESSION = "OfflineSession";
        public static string OFFLINE_SESSION_ORDER = "OfflineSessionOrder";
        public static string MESSAGE_BOARD = "MessageBoard";
        public static string MEMBER_CASH_LOG = "MemberCashLog";
        public static string AREA_INFO = "AreaInfo";
        public static string TABLE_INFO = "TableInfo";
        public static string TABLE_ORDER = "TableOrder";
        public static string TABLE_ORDER_ITEM = "TableOrderItem";
        public static string REGISTER_INFO = "register_info";
		public static string DATA_TABLE_VERSION = "data_table_version";
        public static string PRODUCT_SELLER_INFO = "product_seller_info";
        public static string TAG_INFO = "TagInfo";
        public static string TAG_INFO_LINK = "TagInfoLink";
		public static string MODULE_ACCOUNT = "account";
        public static string MODULE_ORDER = "order";
        /// <summary>
        /// Advances and returns one offline session row's sequence number by reading it,
        /// incrementing it, writing it back and committing. Example: a stored seqNo of 4 returns 5
        /// and stores 5. When no row has this _id, the reader yields nothing, seqNo goes from 0 to
        /// 1, the update touches no rows, and 1 is still returned.
        /// </summary>
        public static int getSeqNo(string sessionId)
        {
            using (SQLiteConnection conn = SQLiteConn.GetInstance().CreateConn(null)) {
                int seqNo = 0;
                // The transaction is begun before the read and committed only after the write; any
                // exception rolls it back and is rethrown to the caller.
                IDbTransaction tran = conn.BeginTransaction();
                try{
                    using (IDbCommand cmd = conn.CreateCommand()){
                        cmd.CommandText = "select seqNo from " + OFFLINE_SESSION + " where _id = @_id";
                        // This parameter is reused by the update below, since only CommandText
                        // changes between the two statements.
                        cmd.Parameters.Add(new SQLiteParameter("_id", sessionId));
                        using (IDataReader dr = cmd.ExecuteReader()) {
                            if (dr.Read())
                                seqNo = (int)dr["seqNo"];
                        }
                        seqNo++;
                        // Along with the new number, the row's upload status and retry count are
                        // both reset to 0.
                        cmd.CommandText = "update " + OFFLINE_SESSION + " set seqNo = " + seqNo + " , uploadStatus = 0, retryCount = 0 where _id = @_id ";
                        cmd.ExecuteNonQuery();
                        tran.Commit();
                        return seqNo;
                    }
                }
                catch (Exception) {
                    tran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Loads one row by primary key through a parameterized query and returns its columns as a
        /// dictionary, or null when no row matches.
        /// </summary>
        public static Dictionary<string, object> getById(string table, string id)
        {
            string cmdText = "select * from " + table + " where _id = @_id";
            DataTable dt = new DataTable();
            using (SQLiteConnection conn = SQLiteConn.GetInstance().CreateConn(null))
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = cmdText;
                    cmd.Parameters.Add(new SQLiteParameter("_id", id));
                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
                    {
                        adapter.Fill(dt);
                    }
                }
            }
            // The connection is already closed here; the filled DataTable holds the rows in
            // memory. Only the first row is read, and DBNull becomes null so callers can test
            // values against null.
            if (dt.Rows.Count > 0)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                foreach (DataColumn dc in dt.Columns)
                {
                    dic[dc.ColumnName] = dt.Rows[0][dc.ColumnName] == DBNull.Value ? null : dt.Rows[0][dc.ColumnName];
                }
                return dic;
            }
            return null;
        }
        /// <summary>
        /// Returns the first row matching a raw SQL condition, or null. The constant where 1 = 1
        /// lets a filter be appended with and whether or not one is given; for example, whereStr
        /// status = 1 produces select * from T where 1 = 1  and status = 1 limit 1.
        /// </summary>
        public static Dictionary<string, object> getOneByWhere(string table, string whereStr)
        {
            string cmdText = "select * from " + table + " where 1 = 1 ";
            if (!string.IsNullOrEmpty(whereStr))
            {
                cmdText += " and " + whereStr;
            }
            cmdText += " limit 1";
            DataTable dt = SQLiteConn.GetInstance().getDataTable(cmdText);

            if (dt.Rows.Count > 0)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                foreach (DataColumn dc in dt.Columns)
                {
                    dic[dc.ColumnName] = dt.Rows[0][dc.ColumnName] == DBNull.Value ? null : dt.Rows[0][dc.ColumnName];
                }
                return dic;
            }
            return null;
        }
        /// <summary>
        /// Builds a select from optional fragments that are appended verbatim in the order where,
        /// order by, limit. A null or empty fragment drops its clause, so three empty fragments
        /// select the whole table.
        /// </summary>
        public static DataTable getDataTableByWhere(string table, string whereStr, string orderByStr, string limit)
        {
            string cmdText = "select * from " + table + " where 1 =1 ";
            if (!string.IsNullOrEmpty(whereStr))
            {
                cmdText += " and " + whereStr;
            }
            if (!string.IsNullOrEmpty(orderByStr))
            {
                cmdText += " order by " + orderByStr;
            }
            if (!string.IsNullOrEmpty(limit))
            {
                cmdText += " limit " + limit;
            }
            return SQLiteConn.GetInstance().getDataTable(cmdText);
        }
        /// <summary>
        /// Runs the same query as getDataTableByWhere and converts it to one dictionary per row,
        /// with DBNull mapped to null. No rows yields an empty list rather than null, unlike
        /// getById and getOneByWhere.
        /// </summary>
        public static List<Dictionary<string, object>> getListByWhere(string table, string whereStr, string orderByStr, string limit = null)
        {
            DataTable dt = getDataTableByWhere(table, whereStr, orderByStr, limit);
            if (dt.Rows.Count > 0)
            {
                List<Dictionary<string, object>> results = new List<Dictionary<string, object>>();
                foreach (DataRow dr in dt.Rows)
                {
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        dic[dc.ColumnName] = dr[dc.ColumnName] == DBNull.Value ? null : dr[dc.ColumnName];
                    }
                    results.Add(dic);
                }
                return results;
            }
            return new List<Dictionary<string, object>>();
        }
        /// <summary>
        /// Counts matching rows with count(_id), which skips rows whose _id is NULL. SQLite returns
        /// the count as a 64-bit integer, hence the cast to long; a null scalar gives 0.
        /// </summary>
        public static long getCountByWhere(string table, string whereStr)
        {
            string cmdText = "select count(_id) from " + table + " where 1 =1 ";
            if (!string.IsNullOrEmpty(whereStr))
            {
                cmdText += " and " + whereStr;
            }
            using (IDbConnection conn = SQLiteConn.GetInstance().CreateConn(null))
            {
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = cmdText;
                    object obj = cmd.ExecuteScalar();
                    return obj != null ? (long)obj : 0;
                }
            }
        }
        /// <summary>
        /// Holds the column schema per table name. update, genUpdateSql, genInsertSql and insert
        /// fill it on first use and it is never refreshed, so a column added later is not seen
        /// while the process runs. Keys are compared exactly as passed, so differently cased table
        /// names get separate entries.
        /// </summary>
        private static Dictionary<string /*table*/, DataTable> schemaTableCache = new Dictionary<string, DataTable>();

        public static void update(string table, Dictionary<string, object> updateData)
        {
            Dictionary<string, string> keyMap = new Dictionary<string, string>();
            foreach (string key in updateData.Keys)
            {
                // Maps each lower-cased key to the caller's spelling; when two keys differ only in
                // case, the later one overwrites the earlier.
                keyMap[key.ToLower()] = key;
            }
            using (IDbConnection conn = SQLiteConn.GetInstance().CreateConn(null))
            {
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    Dictionary<string, object> tempData = new Dictionary<string, object>();

                    DataTable schemaTable = null;
                    schemaTableCache.TryGetValue(table, out schemaTable);
                    if (schemaTable == null)
                    {
                        // A schema-only read returns column metadata without fetching any rows.
                        cmd.CommandText = "select * from " + table;
                        using (IDataReader dr = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
                        {
                            schemaTable = dr.GetSchemaTable();
                            schemaTableCache[table] = schemaTable;
                        }
                    }

                    // tempData is filled by walking the schema's columns, keeping the caller's
                    // spelling of each matched key.
                    foreach (DataRow dr in schemaTable.Rows)
                    {
                        string columnName = ((string)dr["ColumnName"]).ToLower();
                        if (keyMap.ContainsKey(columnName))
                        {
                            tempData.Add(keyMap[columnName], updateData[keyMap[columnName]]);
                        }
                    }
                    // The row key must get past the column filter under the exact key _id. A
                    // differently cased key such as _ID is kept under that spelling and still
                    // fails this check.
                    if(!tempData.ContainsKey("_id"))
                    {
                        throw new ArgumentNullException("_id");
                    }
                    StringBuilder sb = new StringBuilder("update ").Append(table).Append(" set ");
                    foreach (KeyValuePair<string /*key*/, object /*value*/> entry in tempData)
                    {
                        if (!entry.Key.Equals("_id"))
                        {
                            // Column names are backquoted, and each value gets a parameter named
                            // after its key; _id is left out of the set list and bound only in the
                            // where clause.
                            sb.Append("`").Append(entry.Key).Append("`").Append(" = @" + entry.Key).Append(",");
                            cmd.Parameters.Add(new SQLiteParameter(entry.Key, entry.Value));
                        }
                    }
                    // Drops the trailing comma after the last assignment.
                    sb.Remove(sb.Length - 1, 1);
                    sb.Append(" where _id = @_id");
                    cmd.Parameters.Add(new SQLiteParameter("_id", tempData["_id"]));
                    cmd.CommandText = sb.ToString();
                    cmd.ExecuteNonQuery();
                };
            }
        }
        /// <summary>
        /// Returns, without executing it, the same update as update but with the values written
        /// inline as SQL literals. Example: {_id: a'b, Flag: true} gives update T set Flag = 1
        /// where _id = 'a''b', with the column name backquoted. The connection is queried only when
        /// the table's schema is not yet cached.
        /// </summary>
        public static string genUpdateSql(string table, Dictionary<string, object> updateData)
        {
            Dictionary<string, string> keyMap = new Dictionary<string, string>();
            foreach (string key in updateData.Keys)
            {
                keyMap[key.ToLower()] = key;
            }
            using (IDbConnection conn = SQLiteConn.GetInstance().CreateConn(null))
            {
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    Dictionary<string, object> tempData = new Dictionary<string, object>();

                    DataTable schemaTable = null;
                    schemaTableCache.TryGetValue(table, out schemaTable);
                    if (schemaTable == null)
                    {
                        cmd.CommandText = "select * from " + table;
                        using (IDataReader dr = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
                        {
                            schemaTable = dr.GetSchemaTable();
                            schemaTableCache[table] = schemaTable;
                        }
                    }

                    foreach (DataRow dr in schemaTable.Rows)
                    {
                        string columnName = ((string)dr["ColumnName"]).ToLower();
                        if (keyMap.ContainsKey(columnName))
                        {
                            tempData.Add(keyMap[columnName], updateData[keyMap[columnName]]);
                        }
                    }
                    if (!tempData.ContainsKey("_id"))
                    {
                        throw new ArgumentNullException("_id");
                    }
                    StringBuilder sb = new StringBuilder("update ").Append(table).Append(" set ");
                    foreach (KeyValuePair<string /*key*/, object /*value*/> entry in tempData)
                    {
                        if (!entry.Key.Equals("_id"))
                        {
                            sb.Append("`").Append(entry.Key).Append("` = ");
                            // Each value is written as a literal by type: null and any type not
                            // listed become null, strings are quoted with embedded quotes doubled,
                            // booleans become 1 or 0, and numbers are written as their text.
                            if (entry.Value == null)
                            {
                                sb.Append("null,");
                            }
                            else if (entry.Value is String)
                            {
                                string value = checkStrValue(entry.Value);
                                sb.Append("'" + value + "',");
                            }
                            else if (entry.Value is Boolean)
                            {
                                sb.Append(((Boolean)entry.Value) ? 1 : 0).Append(",");
                            }
                            else if (entry.Value is float || entry.Value is Int32 || entry.Value is double || entry.Value is decimal || entry.Value is long || entry.Value is short || entry.Value is byte)
                            {
                                sb.Append(entry.Value).Append(",");
                            }
                            else if (entry.Value is DateTime)
                            {
                                // the text form that SQLite parameters give a DateTime
                                sb.Append("'").Append(SQLiteConvert.ToString((DateTime)entry.Value, SQLiteDateFormats.ISO8601, DateTimeKind.Unspecified, null)).Append("',");
                            }
                            else
                            {
                                sb.Append("null,");
                            }
                        }
                    }
                    sb.Remove(sb.Length - 1, 1);
                    // The where value is read from updateData directly and is quoted and escaped
                    // like a string, whatever its type.
                    sb.Append(" where _id = '").Append(checkStrValue(updateData["_id"])).Append("'");
                    return sb.ToString();
                };
            }
        }
        /// <summary>
        /// Turns JSON rows into one literal insert statement per row, without executing them. The
        /// column list comes from the first row's property names filtered against the schema, so
        /// rows must be non-empty or rows[0] throws. A property missing from a later row yields a
        /// null token and is written as null, and properties that appear only in later rows are
        /// ignored.
        /// </summary>
        public static List<string> genInsertSql(string table, List<JObject> rows)
        {
            List<string> result = new List<string>();
            JObject first = rows[0];
            Dictionary<string, string> keyMap = new Dictionary<string, string>();
            foreach (JProperty jProperty in first.Properties())
            {
                keyMap[jProperty.Name.ToLower()] = jProperty.Name;
            }

            DataTable schemaTable = null;
            schemaTableCache.TryGetValue(table, out schemaTable);
            if (schemaTable == null)
            {
                using (IDbConnection conn = SQLiteConn.GetInstance().CreateConn(null))
                {
                    using (IDbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "select * from " + table;
                        using (IDataReader dr = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
                        {
                            schemaTable = dr.GetSchemaTable();
                            schemaTableCache[table] = schemaTable;
                        }
                    }
                }
            }
            foreach (JObject row in rows){
                Dictionary<string, JToken> tempData = new Dictionary<string, JToken>();
                foreach (DataRow dr in schemaTable.Rows)
                {
                    string columnName = ((string)dr["ColumnName"]).ToLower();
                    if (keyMap.ContainsKey(columnName))
                    {
                        tempData.Add(keyMap[columnName], row[keyMap[columnName]]);
                    }
                }
                StringBuilder sb = new StringBuilder("insert into ").Append(table).Append(" ( ");
                foreach (KeyValuePair<string /*key*/, JToken /*value*/> entry in tempData)
                {
                    sb.Append("`").Append(entry.Key).Append("`").Append(",");
                }
                sb.Remove(sb.Length - 1, 1);
                sb.Append(") values ( ");
                foreach (KeyValuePair<string /*key*/, JToken /*value*/> entry in tempData)
                {
                    // Each value is mapped by token type: null or missing becomes null, strings
                    // are quoted and escaped, and booleans become 1 or 0. Floats, integers and
                    // time spans are written as the token's text, dates become quoted ISO8601
                    // text, and objects, arrays and other types become null.
                    if (entry.Value == null || entry.Value.Type == JTokenType.Null)
                    {
                        sb.Append("null,");
                    }
                    else if (entry.Value.Type == JTokenType.String)
                    {
                        string value = checkStrValue(entry.Value);
                        sb.Append("'" + value + "',");
                    }
                    else if (entry.Value.Type == JTokenType.Boolean)
                    {
                        sb.Append(entry.Value.ToObject<Boolean>() ? 1 : 0).Append(",");
                    }
                    else if (entry.Value.Type == JTokenType.Float || entry.Value.Type == JTokenType.Integer || entry.Value.Type == JTokenType.TimeSpan)
                    {
                        sb.Append(entry.Value).Append(",");
                    }
                    else if (entry.Value.Type == JTokenType.Date)
                    {
                        sb.Append("'").Append(SQLiteConvert.ToString(entry.Value.ToObject<DateTime>(), SQLiteDateFormats.ISO8601, DateTimeKind.Unspecified, null)).Append("',");
                    }
                    else
                    {
                        sb.Append("null,");
                    }
                }
                sb.Remove(sb.Length - 1, 1);
                sb.Append(" );");
                result.Add(sb.ToString());
            }
            return result;
        }
        
        /// <summary>
        /// Escapes text for a single-quoted SQL literal by doubling each quote, so O'Neil becomes
        /// O''Neil. Any object is first turned into text with ToString; null and empty values are
        /// returned unchanged.
        /// </summary>
        private static string checkStrValue(Object value)
        {
            string str = value == null ? null : value.ToString();
            if (string.IsNullOrEmpty(str))
                return str;
            if (str.Contains("'"))
            {
                str = str.Replace("'", "''");
            }
            return str;
        }

        /// <summary>
        /// Inserts one row with parameterized values, after the same case-insensitive column
        /// filtering as update. When the filtered data has no _id key, a new GUID is used, as its
        /// text with the four dashes removed, which leaves 32 hex digits.
        /// </summary>
        public static void insert(string table, Dictionary<string, object> insertData)
        {
            Dictionary<string, string> keyMap = new Dictionary<string, string>();
            foreach (string key in insertData.Keys)
            {
                keyMap[key.ToLower()] = key;
            }
            using (IDbConnection conn = SQLiteConn.GetInstance().CreateConn(null))
            {
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    Dictionary<string, object> tempData = new Dictionary<string, object>();

                    DataTable schemaTable = null;
                    schemaTableCache.TryGetValue(table, out schemaTable);
                    if (schemaTable == null)
                    {
                        cmd.CommandText = "select * from " + table;
                        using (IDataReader dr = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
                        {
                            schemaTable = dr.GetSchemaTable();
                            schemaTableCache[table] = schemaTable;
                        }
                    }

                    foreach (DataRow dr in schemaTable.Rows)
                    {
                        string columnName = ((string)dr["ColumnName"]).ToLower();
                        if (keyMap.ContainsKey(columnName))
                        {
                            tempData.Add(keyMap[columnName], insertData[keyMap[columnName]]);
                        }
                    }
                    StringBuilder sb;
                   
                    if (!tempData.ContainsKey("_id"))
                    {
                        tempData["_id"] = Guid.NewGuid().ToString().Replace("-", "");
                    }
                    sb = new StringBuilder("insert into ").Append(table).Append(" ( ");
                    foreach (KeyValuePair<string /*key*/, object /*value*/> entry in tempData)
                    {
                        sb.Append("`").Append(entry.Key).Append("`").Append(",");
                    }
                    sb.Remove(sb.Length - 1, 1);
                    sb.Append(") values ( ");
                    foreach (KeyValuePair<string /*key*/, object /*value*/> entry in tempData)
                    {
                        // The placeholders are named after the keys, and both loops walk the same
                        // unchanged dictionary, so the column list and the values list line up
                        // entry for entry.
                        sb.Append("@").Append(entry.Key).Append(",");
                        cmd.Parameters.Add(new SQLiteParameter(entry.Key, entry.Value));
                    }
                    sb.Remove(sb.Length - 1, 1);
                    sb.Append(" )");
                    cmd.CommandText = sb.ToString();
                    cmd.ExecuteNonQuery();
                    // The filtered data, including any generated _id, is then passed together with
                    // the caller's dictionary to BeanUtils.CopyProperty.
                    BeanUtils.CopyProperty(tempData, insertData);
                }
            }
        }

        /// <summary>
        /// Deletes the row with the given _id through a parameter; a key that matches nothing
        /// deletes nothing and raises no error.
        /// </summary>
        public static void delete(string table,string _id)
        {
            using (IDbConnection conn = SQLiteConn.GetInstance().CreateConn(null))
            {
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    string cmdText = "delete from " + table + " where _id = @_id";
                    cmd.CommandText = cmdText;
                    cmd.Parameters.Add(new SQLiteParameter("_id", _id));
                    cmd.ExecuteNonQuery();
                };
            }
        }
    }
}
