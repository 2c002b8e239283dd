/*
 * Builds a small terrain with three tree instances and three splat layers, then runs the tree
 * components through the engine loop. It checks the replacement objects and colliders made from
 * the terrain's trees, the static height and material samplers, and a knocked collider's tree
 * being restored. It also checks road-side rustle emitters switched on by distance, and a felled
 * trunk's hinge, capsule and sounds. Forest's single TerrainData is edited directly by the test,
 * so later assertions read back the same instances the components restored.
 */
using UnityEngine;
using Xunit;

public class TreeTests : EngineTest
{
    /// <summary>A 1000 m terrain at the origin sloping up along x (0 to 60 m), three splat layers, and trees of prototypes 0, 1 and 2.</summary>
    static Terrain Forest(GameObject treeModel)
    {
        // Heightmap resolution 3 gives the 3×3 height grid set next, and alphamap resolution 4
        // matches the 4×4×3 splat array.
        var data = new TerrainData { heightmapResolution = 3, alphamapResolution = 4 };
        // Every row rises 0, 0.05, 0.1 across x, so height depends only on x: the middle column, x
        // = 500 m, stands at 30 m.
        data.SetHeights(0, 0, new float[,] { { 0f, 0.05f, 0.1f }, { 0f, 0.05f, 0.1f }, { 0f, 0.05f, 0.1f } });
        var splat = new float[4, 4, 3];
        for (int z = 0; z < 4; z++) for (int x = 0; x < 4; x++) splat[z, x, x < 2 ? 1 : 2] = 1f;   // layer 1 west, layer 2 east
        data.SetAlphamaps(0, 0, splat);
        data.treePrototypes = new[] { new TreePrototype { prefab = treeModel }, new TreePrototype { prefab = treeModel }, new TreePrototype { prefab = treeModel } };
        // The first two trees stand 5 m apart near the centre (0.5 and 0.505 of 1000 m) at the
        // centre's height 0.05, and the third sits near the far corner.
        data.treeInstances = new[]
        {
            new TreeInstance { position = new Vector3(0.5f, 0.05f, 0.5f), widthScale = 2f, heightScale = 3f, rotation = Mathf.PI / 2, prototypeIndex = 0 },
            new TreeInstance { position = new Vector3(0.505f, 0.05f, 0.5f), widthScale = 1f, heightScale = 1.5f, prototypeIndex = 1 },
            new TreeInstance { position = new Vector3(0.9f, 0.09f, 0.9f), widthScale = 1f, heightScale = 1f, prototypeIndex = 2 },
        };
        // Clears any sampler instance left from an earlier test before this terrain's sampler is
        // added.
        sTerrainHeightSampler.instance = null;
        var terrain = Make<Terrain>("Terrain", t => t.terrainData = data);
        terrain.gameObject.AddComponent<sTerrainHeightSampler>().terrain = terrain;
        return terrain;
    }

    [Fact]
    public void TerrainTreesBecomeObjectsCollidersSoundsAndFallingTrunks()
    {
        // The inactive parent keeps the tree model and the rustle emitter templates from running
        // as scene objects themselves.
        var hidden = new GameObject("Prefabs"); hidden.SetActive(false);
        var model = WorldRig.Child(hidden.transform, "TreeModel").gameObject;
        var terrain = Forest(model);
        var data = terrain.terrainData;
        var replace = Make<TreeReplace>("TreeReplace");
        var colliders = Make<TreeColliders>("TreeColliders", c => c.treePrefab = model);
        var manager = Make<TerrainTreeManager>("TreeManager", m => m.treeTemplatePrefab = model);
        // One step lets the three components build from the terrain's tree list.
        EngineLoop.Step();
        Assert.Equal(0f, terrain.treeDistance);
        Assert.Equal(2, replace.transform.childCount);   // prototype 2 is not spawned
        Assert.Equal(3, colliders.transform.childCount);
        var first = replace.transform.GetChild(0);
        // 0.5 × 1000 m gives 500 for x and z, and the stored height 0.05 maps to 30 m on the
        // 0-to-60 m slope.
        Assert.Equal(new Vector3(500f, 30f, 500f), first.position);
        // The scale is uniform from widthScale 2 with heightScale 3 unused, and a rotation of π/2
        // radians reads back as 90° about y.
        Assert.Equal(new Vector3(2f, 2f, 2f), first.localScale);
        Assert.Equal(90f, first.localEulerAngles.y, 3);
        // Only x and z count here: the y of 99 is ignored and x = 500 lands on the 30 m column.
        Assert.Equal(30f, sTerrainHeightSampler.Sample(new Vector3(500f, 99f, 0f)), 3);
        Assert.Equal(7f, sTerrainHeightSampler.SampleAll(new Vector3(-5f, 7f, 0f)));   // off every tile: the point's own height
        // x = 100 m falls in alphamap column 0 of 4, in the west half painted with layer 1, while
        // x = 1000 m falls in the last column, painted with layer 2.
        Assert.Equal(1, sTerrainHeightSampler.SampleMaterial(new Vector3(100f, 0f, 100f)));
        Assert.Equal(2, sTerrainHeightSampler.SampleMaterial(new Vector3(1000f, 0f, 1000f)));   // the far edge

        // A collider switched off (knocked over) is put back with its tree 10 s later.
        var knocked = manager.transform.GetChild(0).gameObject;
        knocked.SetActive(false);
        EngineLoop.Step(2);
        // Height 0 is written to the first tree while its collider is off, and after the wait the
        // manager must write back the stored heightScale 3.
        data.SetTreeInstance(0, new TreeInstance { position = new Vector3(0.5f, 0.05f, 0.5f), widthScale = 2f, heightScale = 0f });
        // 600 steps cover the 10 s wait at 60 steps a second, plus 2 to spare.
        EngineLoop.Step(10 * 60 + 2);
        Assert.True(knocked.activeSelf);
        Assert.Equal(3f, data.GetTreeInstance(0).heightScale);
        Object.Destroy(manager.gameObject);
        EngineLoop.Step();
        Assert.Equal(3f, data.GetTreeInstance(0).heightScale);   // restored at its own height, not its width

        // Sound emitters sit 10 m over the trees near the road, one within 15 m; they play within 80 m.
        var car = WorldRig.StandInCar(new Vector3(500f, 0f, 400f));
        WorldRig.Sky(intensity: 0.5f).randomWeather = false;
        // Added to an inactive object, sPathFinder is never woken, and it only carries the car and
        // the node list handed to the sounds manager.
        var nav = new GameObject("Nav"); nav.SetActive(false);
        var path = nav.AddComponent<sPathFinder>(); path.car = car;
        // The single road node at (500, 30, 490) is 10 m from the first tree, inside the 15 m
        // radius.
        path.nodes = new[] { Make<sMapNode>("Node", n => n.transform.position = new Vector3(500f, 30f, 490f)) };
        var emitter = WorldRig.Child(hidden.transform, "Rustle").gameObject;
        emitter.AddComponent<AudioSource>().clip = AudioClip.Create("rustle", 5000, 1, 1000, false);
        emitter.AddComponent<sTreeSounds>();
        var sounds = Make<sTreeSoundsManager>("TreeSounds", s => { s.terrain = terrain; s.navigation = path; s.testingPrefab = emitter; });
        EngineLoop.Step(2);
        var rustle = Assert.Single(sounds.GetComponentsInChildren<sTreeSounds>());
        // The first tree's position (500, 30, 500), raised 10 m.
        Assert.Equal(new Vector3(500f, 40f, 500f), rustle.transform.position);
        Assert.Equal(0.75f, rustle.GetComponent<AudioSource>().volume);
        Assert.False(rustle.GetComponent<AudioSource>().enabled);   // the car is 100 m off
        // From (500, 30, 450) the emitter is about 51 m away (50 m across and 10 m up), within 80
        // m.
        car.transform.position = new Vector3(500f, 30f, 450f);
        EngineLoop.Step();
        Assert.True(rustle.GetComponent<AudioSource>().enabled);

        // A felled trunk hinges at its base, keeps one capsule, sounds its fall and rights itself.
        var trunk = new GameObject("Trunk"); trunk.SetActive(false);
        // Of the two capsules, the one centred 5 m up is kept and the low one at 0.5 m is removed.
        trunk.AddComponent<CapsuleCollider>().center = new Vector3(0, 5, 0);
        trunk.AddComponent<CapsuleCollider>().center = new Vector3(0, 0.5f, 0);
        // Gravity is off, so any turning that is measured comes from TreeFall and not from the
        // trunk dropping.
        var rb = trunk.AddComponent<Rigidbody>(); rb.useGravity = false;
        var fall = trunk.AddComponent<TreeFall>();
        fall.hasHinge = true; fall.startFall = AudioClip.Create("crack", 100, 1, 1000, false); fall.endFall = AudioClip.Create("thud", 100, 1, 1000, false);
        // The trunk is tilted 30° about z, so righting itself shows as a negative z angular
        // velocity.
        trunk.transform.rotation = Quaternion.Euler(0, 0, 30);
        trunk.SetActive(true);
        EngineLoop.Step();
        Assert.Equal(Vector3.right, trunk.GetComponent<HingeJoint>().axis);
        Assert.Equal(new Vector3(0, 5, 0), Assert.Single(trunk.GetComponents<CapsuleCollider>()).center);
        Assert.Equal(new[] { fall.endFall, fall.startFall }, trunk.GetComponent<ImpactSFX>().impactSounds);
        Assert.Equal(fall.startFall, trunk.GetComponent<AudioSource>().lastOneShot);
        Assert.True(rb.angularVelocity.z < 0f);   // turning back toward upright
    }
}
