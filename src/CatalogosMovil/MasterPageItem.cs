/*
 * Holds the database file name and one menu entry's title, icon and target page type.
 */
namespace CatalogosMovil;
public class AppSettings
{
    public static string DatabaseName = "Catalogs.db3";
}

public class MasterPageItem
{
    public string Title { get; set; }
    public string IconSource { get; set; }
    public Type TargetType { get; set; }
}
