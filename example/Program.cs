// Starts the example: dotnet run --project example -- CONFIG_FOLDER, with its commands on standard input.
using System;
using Example;

// Exits with code 2 when the argument count is wrong. A full run of the input ends with code 0.
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- CONFIG_FOLDER");
    return 2;
}
// Leaving this using block disposes the world, which unloads the plugin. The message above is
// printed just before that happens.
using (var world = new World(args[0]))
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        if (line.Trim().Length == 0) continue;
        Console.WriteLine("> " + line.Trim());
        try
        {
            Console.WriteLine(world.Run(line));
        }
        catch (Exception error)
        {
            // A command that throws is reported here, and reading carries on with the next line,
            // so one bad command doesn't end the run.
            Console.WriteLine($"error: {error.GetType().Name}: {error.Message}");
        }
    }
    Console.WriteLine("end of input: the game exits and destroys the plugin");
}
return 0;
