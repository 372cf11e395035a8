// Stand-in for SQLiteNetExtensions (package not served here): reading, writing and deleting an entity with its children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions
{
    /// <summary>
    /// Reads, writes and deletes sqlite-net rows together with their related children. Reads run
    /// one query per owner and relationship and reuse one instance per row type and key, so shared
    /// or looping rows are read once. Writes insert or replace each object once, copy the owner's
    /// key into each child's foreign key, then re-point the child rows. Deletes remove only the
    /// objects reached in memory through CascadeDelete relationships.
    /// </summary>
    internal static class Relations
    {
        public static List<T> GetAllWithChildren<T>(SQLiteConnection conn, Expression<Func<T, bool>> filter, bool recursive)
            where T : new()
        {
            TableQuery<T> query = conn.Table<T>();
            if (filter != null)
            {
                query = query.Where(filter);
            }

            List<T> elements = query.ToList();

            // One instance per row, so that a row reached twice (or a loop) is not read again.
            var cache = new Dictionary<(Type, object), object>();
            TableMapping mapping = conn.GetMapping(typeof(T));
            if (mapping.PK != null)
            {
                foreach (T element in elements)
                {
                    cache[(typeof(T), mapping.PK.GetValue(element))] = element;
                }
            }

            foreach (T element in elements)
            {
                ReadChildren(conn, element, recursive, cache);
            }

            return elements;
        }

        public static void InsertOrReplace(SQLiteConnection conn, object element, bool recursive, ISet<object> cache)
        {
            if (element == null || !cache.Add(element))
            {
                return;
            }

            TableMapping mapping = conn.GetMapping(element.GetType());
            if (mapping.PK != null && mapping.PK.IsAutoInc && IsUnset(mapping.PK.GetValue(element)))
            {
                conn.Insert(element);
            }
            else
            {
                conn.InsertOrReplace(element);
            }

            if (mapping.PK == null)
            {
                return;
            }

            object key = mapping.PK.GetValue(element);
            foreach (Relationship relationship in Relationship.Of(element.GetType()))
            {
                List<object> children = relationship.GetChildren(element);
                object childKey = Convert.ChangeType(key, Nullable.GetUnderlyingType(relationship.ChildKey.PropertyType) ?? relationship.ChildKey.PropertyType);
                foreach (object child in children)
                {
                    relationship.ChildKey.SetValue(child, childKey);
                }

                if (recursive && relationship.Cascade.HasFlag(CascadeOperation.CascadeInsert))
                {
                    foreach (object child in children)
                    {
                        InsertOrReplace(conn, child, true, cache);
                    }
                }

                Link(conn, relationship, key, children);
            }
        }

        public static void Delete(SQLiteConnection conn, IEnumerable elements, bool recursive)
        {
            // The graph in memory says what goes, not the rows in the database.
            var cache = new HashSet<object>(ReferenceEqualityComparer.Instance);
            var doomed = new List<object>();
            foreach (object element in elements)
            {
                Collect(element, recursive, cache, doomed);
            }

            foreach (object element in doomed)
            {
                conn.Delete(element);
            }
        }

        public static ISet<object> NewCache() => new HashSet<object>(ReferenceEqualityComparer.Instance);

        private static void ReadChildren(SQLiteConnection conn, object owner, bool recursive, Dictionary<(Type, object), object> cache)
        {
            TableMapping ownerMapping = conn.GetMapping(owner.GetType());
            if (ownerMapping.PK == null)
            {
                return;
            }

            object key = ownerMapping.PK.GetValue(owner);
            foreach (Relationship relationship in Relationship.Of(owner.GetType()))
            {
                TableMapping childMapping = conn.GetMapping(relationship.ChildType);
                string foreignKey = childMapping.FindColumnWithPropertyName(relationship.ChildKey.Name).Name;
                string orderBy = childMapping.PK == null ? string.Empty : $" order by \"{childMapping.PK.Name}\"";
                List<object> rows = conn.Query(childMapping,
                    $"select * from \"{childMapping.TableName}\" where \"{foreignKey}\" = ?{orderBy}", key);

                var children = new List<object>();
                var firstSeen = new List<object>();
                foreach (object row in rows)
                {
                    if (childMapping.PK == null)
                    {
                        children.Add(row);
                        firstSeen.Add(row);
                        continue;
                    }

                    var id = (relationship.ChildType, childMapping.PK.GetValue(row));
                    if (cache.TryGetValue(id, out object known))
                    {
                        children.Add(known);
                    }
                    else
                    {
                        cache[id] = row;
                        children.Add(row);
                        firstSeen.Add(row);
                    }
                }

                relationship.SetChildren(owner, children);

                if (recursive && relationship.Cascade.HasFlag(CascadeOperation.CascadeRead))
                {
                    foreach (object child in firstSeen)
                    {
                        ReadChildren(conn, child, true, cache);
                    }
                }
            }
        }

        // Points the rows of the given children at their owner; rows that pointed at it before and are no longer
        // among its children are only un-linked, never deleted.
        private static void Link(SQLiteConnection conn, Relationship relationship, object key, List<object> children)
        {
            TableMapping childMapping = conn.GetMapping(relationship.ChildType);
            if (childMapping.PK == null)
            {
                return;
            }

            string table = childMapping.TableName;
            string foreignKey = childMapping.FindColumnWithPropertyName(relationship.ChildKey.Name).Name;
            string primaryKey = childMapping.PK.Name;
            object[] ids = children.Select(c => childMapping.PK.GetValue(c)).Where(id => !IsUnset(id)).ToArray();
            string placeholders = string.Join(",", ids.Select(_ => "?"));

            conn.Execute($"update \"{table}\" set \"{foreignKey}\" = NULL where \"{foreignKey}\" = ? and \"{primaryKey}\" not in ({placeholders})",
                new[] { key }.Concat(ids).ToArray());

            if (ids.Length > 0)
            {
                conn.Execute($"update \"{table}\" set \"{foreignKey}\" = ? where \"{primaryKey}\" in ({placeholders})",
                    new[] { key }.Concat(ids).ToArray());
            }
        }

        private static void Collect(object element, bool recursive, ISet<object> cache, List<object> doomed)
        {
            if (element == null || !cache.Add(element))
            {
                return;
            }

            doomed.Add(element);
            if (!recursive)
            {
                return;
            }

            foreach (Relationship relationship in Relationship.Of(element.GetType()))
            {
                if (!relationship.Cascade.HasFlag(CascadeOperation.CascadeDelete))
                {
                    continue;
                }

                foreach (object child in relationship.GetChildren(element))
                {
                    Collect(child, true, cache, doomed);
                }
            }
        }

        private static bool IsUnset(object key) => key == null || (key is IConvertible && Convert.ToInt64(key) == 0);
    }
}
