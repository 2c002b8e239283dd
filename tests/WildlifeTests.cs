using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class WildlifeTests : EngineTest
{
    static Terrain Flat()
    {
        var terrain = Make<Terrain>("Terrain", t => t.terrainData = new TerrainData());
        terrain.transform.position = new Vector3(-500, 0, -500);
        return terrain;
    }

    [Fact]
    public void BirdsLandFleeTheHornAndSeedBirdsEatThenPayAsTheyLeave()
    {
        Random.InitState(7);
        TruckRig.Player();
        var car = WorldRig.StandInCar(Vector3.zero);
        var hud = WorldRig.PayingHud(car);
        var poi = Make<sMapNode>("Poi", n => n.connections = new() { Make<sMapNode>("A"), Make<sMapNode>("B") });
        poi.transform.position = new Vector3(0, 0, 30);
        var hidden = new GameObject("Prefabs"); hidden.SetActive(false);
        var prefab = new GameObject("Bird");
        prefab.transform.SetParent(hidden.transform);
        prefab.AddComponent<AudioSource>(); prefab.AddComponent<Animator>();
        var b = prefab.AddComponent<sBird>(); b.gravity = 20f; b.flySpeed = 10f; b.caw = new[] { AudioClip.Create("caw", 100, 1, 1000, false) };
        var spawner = Make<sBirdSpawner>("Birds", s => { s.bird = prefab; s.terrain = Flat(); s.navigation = hud.navigation; s.numberOfBirds = 3; });
        EngineLoop.Step(300);
        var flock = spawner.birds.GetComponentsInChildren<sBird>();
        Assert.Equal(3, flock.Length);
        Assert.All(flock, bird => { Assert.Equal(0f, bird.height); Assert.True(Vector3.Distance(bird.transform.position, poi.transform.position) <= 4.5f); });

        // The horn is one press of h, held for a single frame. Twenty more frames are enough for
        // every landed bird to climb above 2 m.
        InputHost.Press("<Keyboard>/h"); EngineLoop.Step(); InputHost.Release("<Keyboard>/h");
        EngineLoop.Step(20);
        Assert.All(flock, bird => Assert.True(bird.height > 2f));   // the horn 30 m away scatters them

        // A thrown seed calls a bird in from 20 m; it eats, and with no seed left it leaves and pays.
        spawner.hud = hud;
        var seed = new GameObject("Seed").transform;
        seed.position = new Vector3(5, 0, 0);
        // The seed goes under spawner.seeds. Two frames later birdList holds exactly one seed bird
        // targeting it, so the three flock birds are not in that list.
        seed.parent = spawner.seeds;
        EngineLoop.Step(2);
        var seedBird = Assert.Single(spawner.birdList);
        Assert.True(seedBird.seedBird);
        Assert.Equal(seed.gameObject, seedBird.targetSeed);
        float before = hud.money;
        // The loop is capped at 3000 frames, so a bird that never leaves fails the checks below
        // instead of hanging. Unity's overloaded == makes the destroyed bird equal null, which
        // ends the loop early.
        for (int i = 0; i < 3000 && seedBird != null; i++) EngineLoop.Step();
        Assert.True(seed == null);
        Assert.True(seedBird == null);
        Assert.True(hud.money > before);
        Assert.Empty(spawner.birdList);
    }

    [Fact]
    public void AFleeingBirdKeepsItsFleeTargetUntilItComesDown()
    {
        Random.InitState(7);
        var car = WorldRig.StandInCar(Vector3.zero);
        var nav = new GameObject("Nav"); nav.SetActive(false);
        var poi = WorldRig.Child(null, "Poi", new Vector3(0, 0, 30));
        var bird = Make<sBird>("Bird", b =>
        {
            b.gameObject.AddComponent<AudioSource>(); b.gameObject.AddComponent<Animator>();
            b.gravity = 20f; b.flySpeed = 10f; b.caw = new[] { AudioClip.Create("caw", 100, 1, 1000, false) };
            b.navigation = nav.AddComponent<sPathFinder>(); b.navigation.car = car; b.terrain = Flat(); b.pois = new() { poi };
        });
        // targetPosition and heightVelocity are non-public, so they are read by reflection.
        // Renaming either field in sBird makes its lookup return null and the test fail at run
        // time.
        var target = typeof(sBird).GetField("targetPosition", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        var rise = typeof(sBird).GetField("heightVelocity", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        EngineLoop.Step(300);
        for (int flee = 0; flee < 4; flee++)
        {
            InputHost.Press("<Keyboard>/h"); EngineLoop.Step(); InputHost.Release("<Keyboard>/h");
            var fleeTo = (Vector3)target.GetValue(bird);
            // Each flee target lies 20 m from the POI, checked to one decimal place.
            Assert.Equal(20f, Vector3.Distance(fleeTo, poi.position), 1);
            // The loop runs while the bird is at least 3 m up or still rising, so it ends once the
            // bird is below 3 m and falling. The target is checked every frame until then.
            for (EngineLoop.Step(); bird.height >= 3f || (float)rise.GetValue(bird) >= 0f; EngineLoop.Step())
                Assert.Equal(fleeTo, (Vector3)target.GetValue(bird));   // until it comes down, no pecking spot replaces it
            // 240 frames give the bird time to settle again before the next horn.
            EngineLoop.Step(240);
        }
        bird.seedBird = true;   // a seed bird with no seed flees from where it is
        InputHost.Press("<Keyboard>/h"); EngineLoop.Step(); InputHost.Release("<Keyboard>/h");
        // y is zeroed so the 20 m is measured along the ground from the bird's own spot rather
        // than from the POI.
        var from = bird.transform.position; from.y = 0;
        Assert.Equal(20f, Vector3.Distance((Vector3)target.GetValue(bird), from), 1);
    }

    [Fact]
    public void DeerStartlesRunsOffAndRespawnsOutOfSight()
    {
        Flat();
        var car = WorldRig.StandInCar(Vector3.zero);
        // The camera gives the deer a view to be out of, which the respawn at the end depends on.
        car.carCamera = WorldRig.Child(car.transform, "Camera").gameObject.AddComponent<Camera>();
        var spawns = WorldRig.Child(null, "DeerSpawns");
        WorldRig.Child(spawns, "Far", new Vector3(0, 0, 500));
        // The deer starts inactive and is enabled only after its spawn points and its sprite's
        // FlipBookAnimate are set.
        var deer = new GameObject("Deer"); deer.SetActive(false);
        deer.transform.position = new Vector3(0, 0, 45);
        var book = WorldRig.Child(deer.transform, "Sprite").gameObject;
        book.AddComponent<MeshRenderer>();
        var anim = book.AddComponent<FlipBookAnimate>(); anim.frames = 12;
        deer.AddComponent<Deer>().spawnpoints = spawns;
        deer.SetActive(true);
        EngineLoop.Step(60);
        Assert.Equal(4, anim.frame);   // alerted within 50: plays to frame 4 and holds
        Assert.Equal(0f, deer.transform.position.x);
        // With the car 35 m from the deer, it runs: the frame moves past the held frame 4 into
        // 6..11.
        car.transform.position = new Vector3(0, 0, 10);
        EngineLoop.Step(60);
        Assert.InRange(anim.frame, 6, 11);
        Assert.True(Mathf.Abs(deer.transform.position.x) > 5f);   // running across
        // The texture offset steps one twelfth a frame, so frame 6 gives x = 0.5.
        Assert.Equal(new Vector2(anim.frame / 12f, 0), book.GetComponent<MeshRenderer>().material.mainTextureOffset);
        car.carCamera.transform.rotation = Quaternion.Euler(0, 180, 0);   // the deer is now behind the view
        EngineLoop.Step();
        // One frame after the camera turns away, the deer is within 5 m of the only spawn point,
        // 500 m ahead.
        Assert.True(Vector3.Distance(deer.transform.position, new Vector3(0, 0, 500)) <= 5f);
    }
}
