// Replaces SQLiteNetExtensions.Attributes.CascadeOperation of the SQLiteNetExtensions package (not served here).
namespace SQLiteNetExtensions.Attributes;

/// <summary>Which operations a relation passes on to its children when they are done recursively.</summary>
[Flags]
public enum CascadeOperation
{
    None = 0,
    CascadeRead = 1,
    CascadeInsert = 2,
    CascadeDelete = 4,
    All = CascadeRead | CascadeInsert | CascadeDelete
}
