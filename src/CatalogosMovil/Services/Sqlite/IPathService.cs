/*
 * Declares the path of the database file and the path of an image by name.
 */
namespace CatalogosMovil.Services.Sqlite
{
    public interface IPathService
    {
        string GetDatabasePath();
        string GetImagePath(string name);
    }
}
