/*
 * Declares three cookie operations, each taking a URL and returning nothing.
 */
namespace CatalogosMovil.Interfaces
{
    public interface ICookie
    {
        void RemoveCookie(string url);
        void GetCookie(string url);
        void LoadCookie(string url);
    }
}
