// Replaces SQLiteNetExtensions.Attributes.OneToManyAttribute of the SQLiteNetExtensions package (not served here).
using SQLite;

namespace SQLiteNetExtensions.Attributes;

/// <summary>Marks a List&lt;TChild&gt; property filled from TChild's table through TChild's [ForeignKey(typeof(Parent))].
/// It derives from sqlite-net's Ignore so the list itself is no column.</summary>
[AttributeUsage(AttributeTargets.Property)]
public class OneToManyAttribute : IgnoreAttribute
{
    public CascadeOperation CascadeOperations { get; set; }
}
