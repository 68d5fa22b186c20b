using System;
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts as a new run of the program would: no objects, no saved prefs, no statics
public abstract class GameTest : IDisposable
{
    readonly string _prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
    readonly TextWriter _console = Console.Out;
    protected readonly StringWriter Output = new StringWriter();

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", _prefs);
        Engine.Reset();
        SonicController.LocalPlayerInstance = null;
        SonicManager.instance = null;
        PlayerSettings.playerName = null;
        Console.SetOut(Output);
    }

    public void Dispose()
    {
        Console.SetOut(_console);
        File.Delete(_prefs);
        // A script that threw is a fault, though the engine goes on
        Assert.DoesNotContain("Error:", Output.ToString());
    }

    protected static void Do(params string[] pLines)
    {
        foreach (string vLine in pLines)
            Host.Do(vLine);
    }

    protected static T Find<T>(string pName) where T : Component => Host.Find<T>(pName);
    protected static string Text(string pName) => Find<TMP_Text>(pName).text;
    protected static GameObject Player => SonicController.LocalPlayerInstance;
    protected static UIManager UI => UnityEngine.Object.FindObjectOfType<UIManager>();
}
