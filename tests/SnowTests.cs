using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SnowTests : EngineTest
{
    /// <summary>Whether the height map shows a mark at canvas (x, y) from the top left.</summary>
    static bool Marked(MiniRenderer R, int x, int y)
    {
        return TruckRig.Frame(R).GetPixel(x, R.height - 1 - y).a > 0;
    }

    [Fact]
    public void TruckAndDentsPressTracksAndStormDriftsStickThenMelt()
    {
        var car = TruckRig.Arcade();
        var terrain = Make<Terrain>("Terrain", t => t.terrainData = new TerrainData { heightmapTexture = new RenderTexture(4, 4, 0) });
        terrain.transform.position = new Vector3(-500, 0, -500);
        var go = new GameObject("SnowTracks");
        go.SetActive(false);
        go.AddComponent<MeshRenderer>();
        var tracks = go.AddComponent<SnowTracks>();   // starts first: Init sets its material's height map
        tracks.car = car; tracks.terrain = terrain; tracks.diameter = 40f;   // 3.2 px a unit
        var R = go.AddComponent<MiniRenderer>();
        R.width = R.height = 128;
        R.spriteSheet = new Texture2D(128, 32);
        for (int x = 0; x < 128; x++) for (int y = 0; y < 32; y++) ((Texture2D)R.spriteSheet).SetPixel(x, y, Color.white);
        go.SetActive(true);
        var dent = Make<StaticSnowDepression>("Rock");
        dent.transform.position = new Vector3(-15, 0, -15);   // canvas (112, 16)
        EngineLoop.Step(4);
        Assert.Equal(R.rt, go.GetComponent<MeshRenderer>().material.GetTexture("_HeightMap"));
        Assert.True(Marked(R, 64, 64));      // wheel tracks under the truck
        Assert.False(Marked(R, 10, 120));
        Assert.True(Marked(R, 112, 16));
        Object.Destroy(dent.gameObject);
        EngineLoop.Step(2);
        Assert.False(Marked(R, 112, 16));    // a static dent lasts one frame unless re-added
        Object.Destroy(car.gameObject); Object.Destroy(go);
        EngineLoop.Step();
        WorldRig.StandInCar(Vector3.zero);

        // A full storm spawns a drift at a far node after 5 s; it stops what drives into it, melts and is cleared.
        WorldRig.Sky(intensity: 1f).randomWeather = false;
        var navObject = new GameObject("Nav"); navObject.SetActive(false);   // a finder with the far node only
        var nav = navObject.AddComponent<sPathFinder>();
        var far = Make<sMapNode>("Far", n => n.connections = new List<sMapNode> { Make<sMapNode>("Next") });
        far.transform.position = new Vector3(0, 0, 150);
        far.connections[0].transform.position = new Vector3(10, 0, 150);
        var hidden = new GameObject("Prefabs"); hidden.SetActive(false);
        var prefab = new GameObject("Drift");
        prefab.transform.SetParent(hidden.transform);
        prefab.AddComponent<BoxCollider>().isTrigger = true;
        prefab.AddComponent<SnowStuck>();
        prefab.AddComponent<SnowDriftMelt>().lifeSpan = 1f;   // minutes: exactly 60 s
        prefab.AddComponent<ShrinkDestroy>().threashold = 0.5f;
        WorldRig.Child(prefab.transform, "Burst").gameObject.AddComponent<ParticleSystem>();
        var drifts = Make<sSnowDriftManager>("Drifts", m => { m.snowDriftPrefab = prefab; m.count = 1; });
        EngineLoop.Step();
        Set(nav, "nodes", new[] { far }); nav.destinationNodes = new List<sMapNode>();
        Set(drifts, "navigation", nav);
        EngineLoop.Step(300);
        var drift = Assert.Single(drifts.snowDrifts);
        Assert.Equal("obstruction", drift.name);
        Assert.Equal(new Vector3(0, 0, 150), drift.transform.position);
        Assert.Equal(90f, drift.transform.eulerAngles.y, 1);
        var burst = drift.GetComponentInChildren<ParticleSystem>();

        var ball = Make<Rigidbody>("Ball", b => b.useGravity = false);
        ball.gameObject.AddComponent<SphereCollider>();
        ball.position = ball.transform.position = new Vector3(0, 0, 149);
        ball.linearVelocity = new Vector3(0, 0, 5);
        EngineLoop.Step(30);
        Assert.True(ball.linearVelocity.magnitude < 0.01f);
        Object.Destroy(ball.gameObject);

        Time.timeScale = 10f;
        EngineLoop.Step(6 * 66);   // 60 s, then under half size in the 10 s shrink
        Assert.Empty(drifts.snowDrifts);
        Assert.Equal(2000, burst.particleCount);
        Assert.True(burst == null);   // unparented, then destroyed a second later
    }
}
