using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Builds the on-foot player's walking body as a scene holds it (CharacterController, Animator,
/// sCharacterController); the input object is TruckRig.Player, the rest of the player ShopTest.World.
/// </summary>
public static class PlayerRig
{
    /// <summary>A walking body with its feet at position (controller 2 m tall, centred 1 m up), built inactive so callers can add parts before it wakes.</summary>
    public static GameObject Body(Vector3 position)
    {
        var go = new GameObject("Guy");
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<CharacterController>().center = Vector3.up;
        go.AddComponent<Animator>();
        var walk = go.AddComponent<sCharacterController>();
        walk.acceleration = 40;
        walk.deceleration = 5;
        walk.gravity = 20;
        return go;
    }

    /// <summary>An item prefab (AudioSource, Animator) kept under an inactive parent, so that, like a prefab asset, it never wakes; its clones do.</summary>
    public static GameObject Prefab(string name, System.Action<GameObject> wire)
    {
        var go = new GameObject(name);
        go.transform.SetParent(new GameObject("Prefabs").transform);
        go.transform.parent.gameObject.SetActive(false);
        go.AddComponent<AudioSource>();
        go.AddComponent<Animator>();
        wire(go);
        return go;
    }
}

/// <summary>
/// Base of the on-foot tests: ShopTest's world (truck, HUD, player with items) with the truck held
/// still where its exits clear the ground, the HUD's world-point drawing (a canvas and its marker
/// and warning lists, as Init gives them) and the player's GuySFX; then the player gets out.
/// </summary>
public abstract class OnFootTest : ShopTest
{
    /// <summary>The player's GuySFX source; lastOneShot names the clip of the last sound.</summary>
    protected AudioSource sound;

    protected void OnFoot(float money = 100, int itemCount = 20)
    {
        World(money, itemCount: itemCount);
        // Kinematic, origin 1 m up (the exit spheres clear the ground), named "Car" as the bed test wants.
        car.rb.isKinematic = true;
        car.transform.position = new Vector3(0, 1, 0);
        car.gameObject.name = "Car";
        car.carCamera = guy.cam.cam;
        var canvas = new GameObject("Canvas");
        Set(hud, "R", canvas.AddComponent<MiniRenderer>());
        canvas.SetActive(false);
        Set(hud, "markers", new List<sHUD.Marker>());
        Set(hud, "warnings", new List<string>());
        var light = new GameObject("Light").AddComponent<Light>();
        light.transform.SetParent(items.display.transform, false);
        Set(items.display, "light", light);

        var sfx = guy.gameObject.AddComponent<GuySFX>();
        sound = guy.gameObject.AddComponent<AudioSource>();
        Set(sfx, "source", sound);
        foreach (var clip in new[] { "doorOpen", "doorClose", "handbreak", "pickup", "putdown", "tailgateOpen", "tailgateClose" })
            Set(sfx, clip, AudioClip.Create(clip, 4410, 1, 44100, false));
        // GuySFX keeps the door and handbrake silent for its first 5 s.
        EngineLoop.Step(300);
        Press();
    }

    /// <summary>Holds a key down for frames, then releases it and runs a frame.</summary>
    protected static void Hold(string key, int frames = 1)
    {
        InputHost.Press(key);
        EngineLoop.Step(frames);
        InputHost.Release(key);
        EngineLoop.Step();
    }

    /// <summary>Puts the guy at the spot looking toward look (his model faces the other way).</summary>
    protected void Stand(Vector3 spot, Vector3 look)
    {
        guy.GetComponent<sCharacterController>().MoveTo(spot);
        guy.transform.rotation = Quaternion.LookRotation(-look);
        EngineLoop.Step(5);
    }
}
