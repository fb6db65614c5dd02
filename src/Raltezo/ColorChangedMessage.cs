/*
 * Messenger message that carries a changed Color value to its recipients.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Microsoft.Maui.Graphics;

namespace Raltezo;

public class ColorChangedMessage : ValueChangedMessage<Color>
{
    public ColorChangedMessage(Color color) : base(color) { }
}
