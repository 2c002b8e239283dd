/*
 * Builds a small road graph and checks the path finder against it. The finder tracks the node
 * nearest the truck, names the town the truck is in and routes along the shorter road. When a
 * ToggleMapNode closes the middle node, it drops that node and reroutes the long way, and it
 * restores the short route when the node reopens.
 */
using UnityEngine;
using Xunit;

public class NavigationTests : DeliveryTest
{
    [Fact]
    public void NavigationTracksTheNearestNodeRoutesToTheDestinationAndReroutesAroundAClosedNode()
    {
        // Two roads from S to D: straight through M (200 m), or round by U and V (400 m).
        var s = Node("S", 0, 0);
        var m = Node("M", 0, 100, true);
        var d = Node("D", 0, 200, true);
        var u = Node("U", 100, 0);
        var v = Node("V", 100, 200, true);
        Road(s, m, d);
        Road(s, u, v, d);
        Town("Alpha", 0, 0);
        Town("Beta", 0, 200);
        Shop(s);
        Shop(d);
        var car = TruckRig.Arcade(0, 0);
        var nav = Navigation(car, s);
        var gate = Make<ToggleMapNode>("Gate", g => g.nodeToToggle = m);
        EngineLoop.Step(5);
        Assert.Equal(s, nav.currentClosestNode);
        Assert.Equal("Alpha", nav.CurrentTownName());

        nav.SetDestination(d);
        car.transform.position = car.rb.position = new Vector3(0, 0.45f, 60);
        EngineLoop.Step(2);
        Assert.Equal(m, nav.currentClosestNode);
        Assert.Equal(new[] { "M-D" }, Links(nav));
        // From z 60 the truck is 40 m short of M, and M to D adds 100 m, which gives 140.
        Assert.Equal(140f, nav.DistanceToDestination(), 1);

        gate.nodeActive = false;
        EngineLoop.Step();
        Assert.DoesNotContain(m, nav.nodes);
        Assert.Equal(s, nav.currentClosestNode);
        Assert.Equal(new[] { "S-U", "U-V", "V-D" }, Links(nav));
        // Without M the nearest node is S, 60 m back, then 100 + 200 + 100 m round by U and V,
        // which gives 460.
        Assert.Equal(460f, nav.DistanceToDestination(), 1);

        car.transform.position = car.rb.position = new Vector3(0, 0.45f, 150);
        // At z 150 the truck is nearer Beta at z 200 than Alpha at z 0, so it reads Beta without
        // stepping.
        Assert.Equal("Beta", nav.CurrentTownName());
        gate.nodeActive = true;
        EngineLoop.Step(2);
        Assert.Contains(m, nav.nodes);
        Assert.Equal(new[] { "M-D" }, Links(nav));
    }

    /// <summary>
    /// Turns the current path into "from-to" node-name strings so routes can be compared as arrays.
    /// </summary>
    static string[] Links(sPathFinder nav)
    {
        return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(nav.currentPath, l => l.from.name + "-" + l.to.name));
    }
}
