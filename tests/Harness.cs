using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the player does, in a data folder of its own, after setting every static
/// of the game and the stand-ins back to its start value, as a new process would have them.
/// </summary>
public static class Harness
{
    static readonly (FieldInfo field, object value)[] statics = new[] { typeof(GameState).Assembly, typeof(Engine).Assembly }
        .SelectMany(a => a.GetTypes()).Where(t => !t.ContainsGenericParameters)
        .SelectMany(t =>
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            return t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral && !f.IsInitOnly);
        })
        .Select(f => (f, f.GetValue(null))).ToArray();

    public static GameState Start(string data = null, int seed = 1)
    {
        Engine.Reset();
        foreach (var (field, value) in statics)
        {
            var copy = value is Array ? ((Array)value).Clone()
                : value is System.Collections.ICollection ? Activator.CreateInstance(value.GetType(), value) : value;
            field.SetValue(null, copy);
        }
        var gs = Program.Start(data ?? NewFolder(), seed);
        // The config request is real HTTP and frames take no real time: let it answer first.
        while (gs.uiLoading.activeSelf && Time.time < 10)
        {
            System.Threading.Thread.Sleep(1);
            Engine.Frame();
        }
        Engine.Run(1);
        return gs;
    }

    public static string NewFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "ballscontrol-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>A data folder (a new one unless given) holding the save.</summary>
    public static string Folder(GameStorage storage, string data = null)
    {
        data = data ?? NewFolder();
        File.WriteAllText(Path.Combine(data, "game.json"), JsonUtility.ToJson(storage));
        return data;
    }

    /// <summary>The save in the data folder.</summary>
    public static GameStorage Stored(string data)
    {
        return JsonUtility.FromJson<GameStorage>(File.ReadAllText(Path.Combine(data, "game.json")));
    }

    /// <summary>Runs the player's commands, one a line, and returns what they print.</summary>
    public static string Play(params string[] commands)
    {
        return string.Concat(commands.Select(Program.Command));
    }
}
