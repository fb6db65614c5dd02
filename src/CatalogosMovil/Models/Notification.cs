/*
 * Holds one notification's id, title, message, creation time as text and icon source.
 */
namespace CatalogosMovil.Models
{
    public class Notification
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string CreatedAt { get; set; }
        public string IconSource { get; set; }
    }
}
