// Replaces SQLiteNetExtensions.Extensions (writing) of the SQLiteNetExtensions package (not served here).
using System.Collections;
using SQLite;

namespace SQLiteNetExtensions.Extensions;

public static class WriteOperations
{
    /// <summary>Inserts element; with recursive, inserts the children of its one-to-many lists
    /// (and theirs) with their foreign key set, otherwise writes the foreign key of the listed children.</summary>
    public static void InsertWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
    {
        conn.RunInTransaction(() => Insert(conn, element, recursive));
    }

    /// <summary>Updates element and writes its key into the foreign key of each child in its one-to-many lists.</summary>
    public static void UpdateWithChildren(this SQLiteConnection conn, object element)
    {
        conn.RunInTransaction(() =>
        {
            conn.Update(element);
            WriteForeignKeys(conn, element);
        });
    }

    private static void Insert(SQLiteConnection conn, object element, bool recursive)
    {
        // Insert first: an autoincrement key is known only afterwards.
        conn.Insert(element);
        if (!recursive)
        {
            WriteForeignKeys(conn, element);
            return;
        }
        var pk = Relations.PrimaryKey(conn.GetMapping(element.GetType()), element);
        foreach (var relation in Relations.OneToMany(element.GetType()))
        {
            if (relation.Property.GetValue(element) is not IEnumerable children)
            {
                continue;
            }
            foreach (var child in children.Cast<object>().ToList())
            {
                relation.SetForeignKey(child, pk);
                if (relation.Cascades(Attributes.CascadeOperation.CascadeInsert))
                {
                    Insert(conn, child, true);
                }
                else
                {
                    conn.Insert(child);
                }
            }
        }
    }

    private static void WriteForeignKeys(SQLiteConnection conn, object element)
    {
        var pk = Relations.PrimaryKey(conn.GetMapping(element.GetType()), element);
        foreach (var relation in Relations.OneToMany(element.GetType()))
        {
            if (relation.Property.GetValue(element) is not IEnumerable children)
            {
                continue;
            }
            var childMap = conn.GetMapping(relation.ChildType);
            var fkColumn = childMap.FindColumnWithPropertyName(relation.ForeignKey.Name);
            var sql = $"update \"{childMap.TableName}\" set \"{fkColumn.Name}\" = ? where \"{childMap.PK.Name}\" = ?";
            foreach (var child in children)
            {
                relation.SetForeignKey(child, pk);
                conn.Execute(sql, fkColumn.GetValue(child), childMap.PK.GetValue(child));
            }
        }
    }
}
