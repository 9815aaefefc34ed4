using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using JALVATIA.MIRO.DataAccess;

namespace JALVATIA.MIRO.Business
{
    /// <summary>
    /// Base of the MIRO entities. An entity is one row of the table named after its class (in lower
    /// case); its public fields are the columns, Id the primary key. A fk_ field of 0 is stored as
    /// NULL (no reference) and read back as 0.
    /// </summary>
    public abstract class BusinessObject
    {
        public int Id;

        /// <summary>
        /// Laadt de rij met deze id in het object; bestaat ze niet, dan blijft het object ongewijzigd.
        /// </summary>
        public void Get(int id)
        {
            DataTable rows = Database.Select(GetType().Name.ToLower(), "id", id);
            if (rows.Rows.Count > 0)
            {
                Load(rows.Rows[0]);
            }
        }

        /// <summary>
        /// Voegt het object toe als Id 0 is (en zet dan de nieuwe Id), anders wordt de rij bijgewerkt.
        /// </summary>
        public void Put()
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.Name == "Id")
                    continue;
                object value = field.GetValue(this);
                if (value == null || (field.Name.StartsWith("fk_") && (int)value == 0))
                    value = DBNull.Value;
                values.Add(field.Name.ToLower(), value);
            }
            if (Id == 0)
            {
                Id = Database.Insert(GetType().Name.ToLower(), values);
            }
            else
            {
                Database.Update(GetType().Name.ToLower(), Id, values);
            }
        }

        private void Load(DataRow row)
        {
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (row[field.Name] == DBNull.Value)
                    field.SetValue(this, field.FieldType == typeof(int) ? (object)0 : null);
                else
                    field.SetValue(this, row[field.Name]);
            }
        }

        /// <summary>
        /// De rijen van T waarvan de kolom gelijk is aan de waarde, of alle rijen als de kolom null is.
        /// </summary>
        internal static List<T> List<T>(string column, int value) where T : BusinessObject, new()
        {
            List<T> list = new List<T>();
            foreach (DataRow row in Database.Select(typeof(T).Name.ToLower(), column, value).Rows)
            {
                T item = new T();
                item.Load(row);
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// The entity that a fk_ field points at, loaded on first use and again when the fk_ changes.
        /// </summary>
        protected T Reference<T>(ref T cache, int fk) where T : BusinessObject, new()
        {
            if (cache == null || cache.Id != fk)
            {
                cache = new T();
                cache.Get(fk);
            }
            return cache;
        }
    }
}
