using System;
using System.Globalization;

/// <summary>
/// Does the engine's part: builds the scene named on the command line, then for each line of
/// standard input plays it and prints what the game shows.
/// </summary>
public static class Program {
    public static int Main(string[] args) {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Scene scene = args.Length == 0 ? null : Scene.Load(args[0], args.Length > 1 ? args[1] : "free");
        if (scene == null) {
            Console.Error.WriteLine("usage: example escape|chase|garage [chase|escape|free]");
            return 2;
        }
        Console.WriteLine(scene.Status());
        string line;
        while ((line = Console.ReadLine()) != null) {
            if (line.Trim().Length > 0) {
                Console.WriteLine(scene.Command(line.Trim()) ?? scene.Status());
            }
        }
        return 0;
    }
}
