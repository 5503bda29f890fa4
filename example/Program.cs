// Starts the game as a player would: optionally the game server stand-in first, then the first scene,
// then one typed command per line on standard input.
using System;
using Server;
using UnityEngine;

public static partial class Host {
    public static void Main(string[] args) {
        string scene = "start";
        for (int i = 0; i < args.Length; i++) {
            if (args[i] == "--server") {
                // The server stand-in on this machine, and the game's setting pointed at it as the dev screen does.
                int port = int.Parse(args[++i]);
                new GameServer(port).Start();
                Point("localhost:" + port);
            } else if (args[i] == "--api") {
                Point(args[++i]);
            } else {
                scene = args[i];
            }
        }
        Start(scene);
        Console.WriteLine(Show());
        Console.WriteLine("> ");
        for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";) {
            if (line.Trim() != "") Console.WriteLine(Execute(line));
            Console.WriteLine("> ");
        }
        // Unity writes the preferences when the player quits.
        PlayerPrefs.Save();
    }

    /// <summary>The setting the game reads for its server: ApiEnv.CUSTOM with host:port.</summary>
    static void Point(string hostPort) {
        PlayerPrefs.SetInt(PrefsKey.Environement, (int)ApiEnv.CUSTOM);
        PlayerPrefs.SetString(PrefsKey.CustomEnv, hostPort);
        PlayerPrefs.Save();
    }
}
