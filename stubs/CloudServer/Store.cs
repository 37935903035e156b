// Stand-in for the store's cloud back end (not the real service): its data, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    /// <summary>A synced table: entities by id, each with the version of its last change.</summary>
    public class Table
    {
        public long version;
        public Dictionary<string, JObject> items = new Dictionary<string, JObject>();
        public Dictionary<string, long> versions = new Dictionary<string, long>();
    }

    /// <summary>
    /// Synced tables by name (from the seed) and received records by entity name (uploads, devices, POS,
    /// orders paid online, top-up logs). Every change takes the next value of one counter. Callers lock the store.
    /// </summary>
    public class Store
    {
        // seconds since 2020, so the versions keep rising when the stand-in starts again
        private long counter = (long)(DateTime.UtcNow - new DateTime(2020, 1, 1)).TotalSeconds;
        public Dictionary<string, Table> tables = new Dictionary<string, Table>();
        private Dictionary<string, Dictionary<string, JObject>> recordLists = new Dictionary<string, Dictionary<string, JObject>>();

        /// <summary>Loads a seed file shaped { module: { table: [entity, ...] } }.</summary>
        public Store(string seedPath)
        {
            JObject seed = Server.parse(File.ReadAllText(seedPath));
            foreach (JProperty module in seed.Properties().Where(p => p.Value.Type == JTokenType.Object))
            {
                foreach (JProperty table in ((JObject)module.Value).Properties())
                {
                    tables[table.Name] = new Table();
                    foreach (JObject entity in (JArray)table.Value)
                    {
                        put(table.Name, entity);
                    }
                }
            }
        }

        /// <summary>Saves a copy of the entity and bumps its version.</summary>
        public void put(string table, JObject entity)
        {
            Table t = tables[table];
            string id = (string)entity["_id"];
            t.items[id] = (JObject)entity.DeepClone();
            t.version = ++counter;
            t.versions[id] = t.version;
        }

        /// <summary>The stored entity itself, or null.</summary>
        public JObject get(string table, string id)
        {
            Table t;
            JObject entity = null;
            if (id != null && tables.TryGetValue(table, out t))
            {
                t.items.TryGetValue(id, out entity);
            }
            return entity;
        }

        public List<JObject> find(string table, Func<JObject, bool> where)
        {
            return tables.ContainsKey(table) ? tables[table].items.Values.Where(where).ToList() : new List<JObject>();
        }

        public Dictionary<string, JObject> records(string entityName)
        {
            if (!recordLists.ContainsKey(entityName))
            {
                recordLists[entityName] = new Dictionary<string, JObject>();
            }
            return recordLists[entityName];
        }

        public JObject getRecord(string entityName, string id)
        {
            JObject record = null;
            if (id != null)
            {
                records(entityName).TryGetValue(id, out record);
            }
            return record;
        }
    }
}
