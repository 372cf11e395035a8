// Stand-in for SQLiteNetExtensions (package not served here): the write extensions on a sqlite-net connection.
using System.Collections;
using SQLite;

namespace SQLiteNetExtensions.Extensions
{
    public static class WriteOperations
    {
        // A new row (key 0) is inserted and gets its key; a known row is replaced. Children get their foreign key
        // set to the owner's key and, when recursive, are written the same way.
        public static void InsertOrReplaceWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            Relations.InsertOrReplace(conn, element, recursive, Relations.NewCache());
        }

        public static void InsertOrReplaceAllWithChildren(this SQLiteConnection conn, IEnumerable elements, bool recursive = false)
        {
            var cache = Relations.NewCache();
            foreach (object element in elements)
            {
                Relations.InsertOrReplace(conn, element, recursive, cache);
            }
        }

        public static void DeleteAll(this SQLiteConnection conn, IEnumerable objects, bool recursive = false)
        {
            Relations.Delete(conn, objects, recursive);
        }

        public static void Delete(this SQLiteConnection conn, object element, bool recursive)
        {
            Relations.Delete(conn, new[] { element }, recursive);
        }
    }
}
