using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common
{
    /// <summary>
    /// Converts JSON to dictionaries and tables of plain values (the database binds them as they are) and copies them.
    /// </summary>
    public static class BeanUtils
    {
        public static Dictionary<string, object> Json2Dic(JObject obj)
        {
            if (obj == null)
                return null;
            Dictionary<string, object> dic = new Dictionary<string, object>();
            foreach (JProperty p in obj.Properties())
                dic[p.Name] = toValue(p.Value);
            return dic;
        }

        public static List<Dictionary<string, object>> JArrayToList(JArray array)
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            foreach (JToken t in array)
                list.Add(Json2Dic((JObject)t));
            return list;
        }

        /// <summary>
        /// One column per key, in the order the keys first appear; JSON null becomes DBNull.
        /// </summary>
        public static DataTable JArrayToDataTable(JArray array)
        {
            DataTable dt = new DataTable();
            foreach (JObject obj in array)
                foreach (JProperty p in obj.Properties())
                    if (!dt.Columns.Contains(p.Name))
                        dt.Columns.Add(p.Name, typeof(object));
            foreach (JObject obj in array)
            {
                DataRow row = dt.NewRow();
                foreach (JProperty p in obj.Properties())
                    row[p.Name] = toValue(p.Value) ?? DBNull.Value;
                dt.Rows.Add(row);
            }
            return dt;
        }

        public static Dictionary<string, object> CloneDictionary(Dictionary<string, object> source)
        {
            return source == null ? null : new Dictionary<string, object>(source);
        }

        public static DataTable CloneDataTable(DataTable source)
        {
            return source == null ? null : source.Copy();
        }

        public static void CopyProperty(Dictionary<string, object> source, Dictionary<string, object> target)
        {
            foreach (KeyValuePair<string, object> kv in source)
                target[kv.Key] = kv.Value;
        }

        private static object toValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Integer:
                    long l = token.Value<long>();
                    if (l >= int.MinValue && l <= int.MaxValue)
                        return (int)l;
                    return l;
                case JTokenType.Float:
                    return token.Value<decimal>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.String:
                case JTokenType.Date:
                case JTokenType.Guid:
                case JTokenType.Uri:
                case JTokenType.TimeSpan:
                    return token.ToString();
                default:
                    return token.ToString(Formatting.None);
            }
        }
    }
}
