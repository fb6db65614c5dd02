// Replaces SQLiteNetExtensions.Attributes.ForeignKeyAttribute of the SQLiteNetExtensions package (not served here).
namespace SQLiteNetExtensions.Attributes;

/// <summary>Marks the column holding the primary key of a row of ForeignType's table.</summary>
[AttributeUsage(AttributeTargets.Property)]
public class ForeignKeyAttribute : Attribute
{
    public ForeignKeyAttribute(Type foreignType)
    {
        ForeignType = foreignType;
    }

    public Type ForeignType { get; }
}
