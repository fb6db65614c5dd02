/*
 * Declares a single method that shows a short message to the user.
 */
namespace CatalogosMovil.Interfaces
{
    public interface IMessages
    {
        void ShortAlert(string message);
    }
}
