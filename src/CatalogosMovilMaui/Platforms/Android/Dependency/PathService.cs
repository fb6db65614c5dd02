/*
 * Builds file paths under the user's documents folder. The database path comes from
 * AppSettings.DatabaseName after the folder is created; image paths come from the given file name.
 */
using CatalogosMovil;
using CatalogosMovil.Services.Sqlite;


namespace CatalogosMovilMaui.Platforms.Android.Dependency;

public class PathService : IPathService
{
    public string GetDatabasePath()
    {
        var docPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        Directory.CreateDirectory(docPath);
        return System.IO.Path.Combine(docPath, AppSettings.DatabaseName);
    }

    public string GetImagePath(string name)
    {
        var docPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        return System.IO.Path.Combine(docPath, name);
    }
}
