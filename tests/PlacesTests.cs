/*
 * Checks the open-road builders and a spline helper in one pass. A fixed list of pieces is chained
 * end to end. A generated highway's pieces flip sides and show matching biome variants. Two poles
 * string a wire that moves in a storm. A straight spline is sampled by count and by interval.
 * Templates sit under an inactive holder so that only their copies run, and a fixed seed makes
 * each run repeat.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;
using Xunit;

public class PlacesTests : EngineTest
{
    /// <summary>A road piece prefab (held under an inactive holder) 20 m long with its exit child.</summary>
    static GameObject Piece(Transform holder, string exit)
    {
        // The exit child sits 20 m ahead on local z, so each chained copy starts where the
        // previous copy's exit is.
        var piece = WorldRig.Child(holder, "Piece").gameObject;
        WorldRig.Child(piece.transform, exit, new Vector3(0, 0, 20));
        return piece;
    }

    [Fact]
    public void HighwaysChainTheirPiecesBiomesPickVariantsPolesStringWiresAndSplinesSample()
    {
        // Seeding Unity's random generator makes any random choices during the run repeat from one
        // run to the next.
        Random.InitState(3);
        var hidden = new GameObject("Prefabs"); hidden.SetActive(false);
        var hwyPiece = Piece(hidden.transform, "Joint");
        hwyPiece.AddComponent<sHWYinfo>().connectionPoints = new[] { hwyPiece.transform.GetChild(0) };
        // Three repeats of piece 0 each start at the previous copy's Joint, which puts the third
        // copy at 2 × 20 = 40 m.
        var hwy = Make<sHWYgen>("HWY", g => { g.segments = new[] { hwyPiece }; g.instructions = new() { new sHWYgen.Instruction { index = 0, repeat = 3 } }; });
        EngineLoop.Step();
        Assert.Equal(3, hwy.transform.childCount);
        Assert.Equal(new Vector3(0, 0, 40), hwy.transform.GetChild(2).position);   // end to end

        var piece = Piece(hidden.transform, "Outgoing");
        var biome = piece.AddComponent<HighwayBiome>();
        biome.leftVariant = WorldRig.Child(piece.transform, "Left").gameObject;
        biome.rightVariant = WorldRig.Child(piece.transform, "Right").gameObject;
        var forest = new HighwayBiome.Biome { name = "forest", leftVariant = WorldRig.Child(piece.transform, "ForestLeft").gameObject, rightVariant = WorldRig.Child(piece.transform, "ForestRight").gameObject };
        forest.leftVariant.SetActive(false); forest.rightVariant.SetActive(false);
        biome.biomes = new() { forest };
        // The clock is static, so it is reset here; a value left by an earlier test would
        // otherwise carry over.
        HighwayBiome.clock = 0;
        var road = new GameObject("Road").transform;
        var seed = Piece(road, "Outgoing").transform;
        var cap = new GameObject("EndCap").transform;
        var gen = Make<sHighwayGenerator>("Highway", g => { g.seedHighway = seed; g.highwaySegmentPrefab = piece; g.totalSegments = 4; g.endCap = cap; });
        EngineLoop.Step(3);
        // Five entries: the seed piece plus the four generated segments.
        Assert.Equal(5, gen.highway.Count);
        for (int i = 1; i < 5; i++)
        {
            var segment = gen.highway[i];
            Assert.Equal(road, segment.parent);
            Assert.True(Vector3.Distance(gen.highway[i - 1].Find("Outgoing").position, segment.position) < 1e-3f);
            Assert.InRange(Vector3.Angle(gen.highway[i - 1].forward, segment.forward), 0f, 2.9f);   // tilts up a little more
            var b = segment.GetComponent<HighwayBiome>();
            // A negative x scale marks a mirrored piece, and the left variants show only then; the
            // right ones show only for a positive scale.
            Assert.Equal(segment.localScale.x < 0, b.leftVariant.activeSelf);
            Assert.Equal(segment.localScale.x > 0, b.rightVariant.activeSelf);
            Assert.Equal(segment.localScale.x < 0, b.biomes[0].leftVariant.activeSelf);   // the active biome's own side shows
            Assert.Equal(segment.localScale.x > 0, b.biomes[0].rightVariant.activeSelf);
        }
        Assert.Equal(gen.highway[2].position, cap.position);

        // Two poles 30 m apart wire up; the storm sways the wire.
        WorldRig.Sky(intensity: 1f).randomWeather = false;
        // Each wire top is a child of its own pole, and the tops are 30 m apart on x; only the
        // first sets a hang height of 1.
        var a = Make<WireConnection>("TopA", w => { w.wireCurve = WorldRig.Line(0f, 1f); w.hangHeight = 1f; w.transform.SetParent(new GameObject("PoleA").transform); w.transform.position = new Vector3(500, 10, 0); });
        var c = Make<WireConnection>("TopB", w => { w.wireCurve = WorldRig.Line(0f, 1f); w.transform.SetParent(new GameObject("PoleB").transform); w.transform.position = new Vector3(530, 10, 0); });
        EngineLoop.Step(70);   // the pole at x 530 waits 0.06 s, the one at 500 none
        var wire = Assert.Single(a.GetComponentsInChildren<LineRenderer>());
        Assert.Equal(c, Assert.Single(a.connections));
        Assert.Empty(c.connections);   // the other pole already joins it
        // The six points run from this pole's top to the other pole's top.
        Assert.Equal(6, wire.positionCount);
        Assert.True(Vector3.Distance(new Vector3(530, 10, 0), wire.GetPosition(5)) <= 0.2f);   // ends at the other pole
        Assert.InRange(10f - wire.GetPosition(0).y, 1f, 1.2f);   // sags hangHeight plus up to 0.2
        var first = wire.GetPosition(2);
        EngineLoop.Step(5);
        // A point sampled five frames later has moved, so the wire is recomputed while it sways.
        Assert.NotEqual(first, wire.GetPosition(2));

        var spline = new Spline();
        spline.Add(new float3(0, 0, 0), TangentMode.Linear); spline.Add(new float3(0, 0, 10), TangentMode.Linear);
        // Five samples along the 10 m line fall every 2.5 m, so index 3 is at 7.5.
        Assert.True(SplineUtil.SampleSplineUniform(spline, 5, out var points, out _, out _));
        Assert.Equal(7.5f, points[3].z, 3);
        // Stepping 3 m gives 0, 3, 6 and 9, and the end at 10 is still added although it lies only
        // 1 m past the last step.
        Assert.True(SplineUtil.SampleSplineInterval(spline, new GameObject("Container").transform, 3f, out points, out _, out _));
        Assert.Equal(new[] { 0f, 3f, 6f, 9f, 10f }, System.Array.ConvertAll(points, p => (float)System.Math.Round(p.z, 2)));
    }
}
