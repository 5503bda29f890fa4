using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One player's device: a data folder, the server stand-in on a free localhost port, and the host
/// started as the player starts the game, driven by its typed commands.
/// </summary>
public sealed class Session : IDisposable {
    public readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    public readonly GameServer Server;
    /// <summary>What the game logged as errors (exceptions among them), in this session's launches.</summary>
    public readonly System.Collections.Concurrent.ConcurrentQueue<string> Errors = new System.Collections.Concurrent.ConcurrentQueue<string>();
    Process _host;

    public Session(GameServer server = null) {
        Directory.CreateDirectory(DataPath);
        Server = server ?? new GameServer(FreePort());
        Server.Start();
    }

    public static int FreePort() {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Starts the game (again, as a new process) on a scene; returns what it shows first.</summary>
    public string Launch(string scene = "start", string api = null) {
        _host?.Kill();
        var info = new ProcessStartInfo("dotnet", $"Host.dll --api {api ?? "localhost:" + Server.Port} {scene}") {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.Environment["PERSISTENT_DATA_PATH"] = DataPath;
        info.Environment["UNITY_QUIET"] = "1";
        _host = Process.Start(info);
        _host.ErrorDataReceived += (s, e) => {
            if (e.Data == null) return;
            Errors.Enqueue(e.Data);
            Console.Error.WriteLine(e.Data);
        };
        _host.BeginErrorReadLine();
        return Read();
    }

    string Read() {
        var lines = new List<string>();
        for (string line; (line = _host.StandardOutput.ReadLine()) != "> ";) {
            if (line == null) throw new Exception("the host stopped: " + string.Join("\n", lines));
            lines.Add(line);
        }
        return string.Join("\n", lines);
    }

    /// <summary>Runs one of the host's commands and returns what it printed.</summary>
    public string Do(string command) {
        _host.StandardInput.WriteLine(command);
        return Read();
    }

    public string Show() => Do("show");

    public JsonElement Prefs => JsonDocument.Parse(File.ReadAllText(Path.Combine(DataPath, "PlayerPrefs"))).RootElement;

    /// <summary>The rows a query gives in the game's own database file; its values ($1, $2...) as parameters.</summary>
    public List<object[]> Rows(string sql, params object[] values) {
        var rows = new List<object[]>();
        using var connection = new SqliteConnection("Data Source=" + Path.Combine(DataPath, "game.db") + ";Pooling=False");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("$" + (i + 1), values[i]);
        using var reader = command.ExecuteReader();
        while (reader.Read()) {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        return rows;
    }

    /// <summary>Quits the game, as the player does.</summary>
    public void Close() {
        if (_host != null && !_host.HasExited) {
            _host.StandardInput.WriteLine("quit");
            if (!_host.WaitForExit(5000)) _host.Kill();
        }
    }

    public void Dispose() {
        Close();
        Server.Stop();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}
