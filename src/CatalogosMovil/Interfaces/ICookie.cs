namespace CatalogosMovil.Interfaces
{
    public interface ICookie
    {
        void RemoveCookie(string topic);
        void GetCookie(string url);
        void LoadCookie(string url);
    }
}
