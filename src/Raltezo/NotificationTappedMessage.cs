/*
 * Declares an empty class with no members or behaviour.
 */
namespace Raltezo;

public class NotificationTappedMessage
{
}
