// Replaces SQLiteNetExtensions.Extensions (reading) of the SQLiteNetExtensions package (not served here).
using System.Collections;
using System.Linq.Expressions;
using SQLite;

namespace SQLiteNetExtensions.Extensions;

public static class ReadOperations
{
    /// <summary>Rows of T (those matching filter, if given), each with its one-to-many lists filled.</summary>
    public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false)
        where T : new()
    {
        var query = conn.Table<T>();
        if (filter != null)
        {
            query = query.Where(filter);
        }
        var rows = query.ToList();
        foreach (var row in rows)
        {
            conn.GetChildren(row, recursive);
        }
        return rows;
    }

    /// <summary>The row of T with this primary key, its one-to-many lists filled. Throws InvalidOperationException when there is none.</summary>
    public static T GetWithChildren<T>(this SQLiteConnection conn, object pk, bool recursive = false)
        where T : new()
    {
        var row = conn.Get<T>(pk);
        conn.GetChildren(row, recursive);
        return row;
    }

    /// <summary>Fills each one-to-many list of element from the child table by its foreign key
    /// (an empty list when there are none); with recursive, the children's lists too.</summary>
    public static void GetChildren(this SQLiteConnection conn, object element, bool recursive = false)
    {
        var parentMap = conn.GetMapping(element.GetType());
        var pk = Relations.PrimaryKey(parentMap, element);
        foreach (var relation in Relations.OneToMany(element.GetType()))
        {
            var childMap = conn.GetMapping(relation.ChildType);
            var fkColumn = childMap.FindColumnWithPropertyName(relation.ForeignKey.Name);
            var list = (IList)Activator.CreateInstance(relation.Property.PropertyType);
            var children = conn.Query(childMap, $"select * from \"{childMap.TableName}\" where \"{fkColumn.Name}\" = ?", pk);
            foreach (var child in children)
            {
                if (recursive && relation.Cascades(Attributes.CascadeOperation.CascadeRead))
                {
                    conn.GetChildren(child, true);
                }
                list.Add(child);
            }
            relation.Property.SetValue(element, list);
        }
    }
}
