/*
 * Declares an empty sealed class with no members or behaviour.
 */
namespace CatalogosMovil.Helpers
{
    public sealed class AsyncLock
    {
    }
}
