namespace CatalogosMovil.Models
{
    /// <summary>
    /// Status values stored with the Login setting; Supervised is the logged-in status.
    /// </summary>
    public enum ConnectionStates
    {
        Supervised = 1
    }
}
