// The phone stand-in (stands in for the Android phone): the program's start. It starts the phone and the
// app, shows the first screen, then runs the commands read from standard input, one a line.
namespace Device;

static class Program
{
    /// <summary>Arguments: "offline" starts the phone without a connection, "dark" in the dark theme.</summary>
    static void Main(string[] args)
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        var phone = Phone.Start(!args.Contains("offline"), args.Contains("dark") ? AppTheme.Dark : AppTheme.Light);
        Console.Write(phone.Run(""));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase)) break;
            Console.WriteLine("> " + line);
            Console.Write(phone.Run(line));
        }
    }
}
