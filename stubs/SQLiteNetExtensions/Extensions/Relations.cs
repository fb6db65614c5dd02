// Replaces the relation look-up of the SQLiteNetExtensions package (not served here): reads the attributes by reflection.
using System.Collections.Concurrent;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions;

/// <summary>A List&lt;TChild&gt; property marked [OneToMany] and the TChild property marked [ForeignKey(typeof(Parent))].</summary>
internal sealed class Relation
{
    public PropertyInfo Property { get; init; }
    public Type ChildType { get; init; }
    public PropertyInfo ForeignKey { get; init; }
    public CascadeOperation CascadeOperations { get; init; }

    public bool Cascades(CascadeOperation operation) => (CascadeOperations & operation) == operation;

    public void SetForeignKey(object child, object parentKey)
    {
        var type = Nullable.GetUnderlyingType(ForeignKey.PropertyType) ?? ForeignKey.PropertyType;
        ForeignKey.SetValue(child, parentKey == null ? null : Convert.ChangeType(parentKey, type));
    }
}

internal static class Relations
{
    private static readonly ConcurrentDictionary<Type, IReadOnlyList<Relation>> Cache = new();

    public static object PrimaryKey(TableMapping map, object element)
    {
        if (map.PK == null)
        {
            throw new NotSupportedException($"{map.MappedType.Name} has no [PrimaryKey]; its children cannot be related to it.");
        }
        return map.PK.GetValue(element);
    }

    public static IReadOnlyList<Relation> OneToMany(Type parentType) => Cache.GetOrAdd(parentType, Find);

    private static IReadOnlyList<Relation> Find(Type parentType)
    {
        var relations = new List<Relation>();
        foreach (var property in parentType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            var attribute = property.GetCustomAttribute<OneToManyAttribute>(true);
            if (attribute == null)
            {
                continue;
            }
            var listType = property.PropertyType;
            // Only List<T> is accepted for a one-to-many property here, and any other type throws.
            // SQLiteNetExtensions also fills arrays and ObservableCollection<T> for a [OneToMany]
            // property.
            if (!listType.IsGenericType || listType.GetGenericTypeDefinition() != typeof(List<>))
            {
                throw new NotSupportedException($"{parentType.Name}.{property.Name}: [OneToMany] needs a List<T> property.");
            }
            var childType = listType.GetGenericArguments()[0];
            var foreignKey = childType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType is Type t && t.IsAssignableFrom(parentType))
                ?? throw new NotSupportedException($"{parentType.Name}.{property.Name}: {childType.Name} has no [ForeignKey(typeof({parentType.Name}))] property.");
            relations.Add(new Relation
            {
                Property = property,
                ChildType = childType,
                ForeignKey = foreignKey,
                CascadeOperations = attribute.CascadeOperations
            });
        }
        return relations;
    }
}
