// The tests' host: registers the start's scenes and runs frames, as the start does.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    static Play()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS", Path.Combine(Path.GetTempPath(), $"prefs-{Environment.ProcessId}.txt"));
        Scenes.Register();
    }

    /// <summary>Loads a scene after a run that saved these prefs, past the first run.</summary>
    public static void Load(string scene, params (string key, int value)[] prefs)
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("firstRun", 1);
        foreach (var (key, value) in prefs) PlayerPrefs.SetInt(key, value);
        Time.timeScale = 1;
        CameraController._area = 0;
        Open(scene);
    }

    /// <summary>Loads a scene as the game does: built in one frame, started in the next.</summary>
    public static void Open(string scene)
    {
        SceneManager.LoadScene(scene);
        Frames(2);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Host.Frame();
    }

    public static GameObject Find(string name) => GameObject.Find(name);
    public static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();
    public static string Text(string name) => Find<UnityEngine.UI.Text>(name).text;
    public static string Scene => SceneManager.GetActiveScene().name;
}
