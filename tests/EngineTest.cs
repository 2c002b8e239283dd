using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Base of the tests: a clean engine and PlayerPrefs in a fresh folder; builds objects as a scene would.</summary>
public abstract class EngineTest
{
    protected EngineTest()
    {
        EngineLoop.Reset();
        PlayerPrefs.folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName());
        // The game's mode flags as a fresh start has them (test classes run in no fixed order).
        PauseSystem.paused = MirrorMode.mirrored = CarLessMode.carless = sEasyRacing.IgnoreRaces = false;
        sEasyRally.menuOpen = sEasyRally.dontStartOpen = sEasyRallyToggle.active = false;
        sEasyRally.rallyModeActive = true;
    }

    /// <summary>Sets a field as the scene file would, public or [SerializeField] private.</summary>
    protected static T Set<T>(T target, string field, object value)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(target, value); return target; }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>A new object with one component, built inactive so fields can be set before Awake, then activated.</summary>
    protected static T Make<T>(string name, System.Action<T> wire = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        wire?.Invoke(c);
        go.SetActive(true);
        return c;
    }
}
