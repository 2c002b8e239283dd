/*
 * Checks that ChallengeManager.GetClosestChallenges ranks challenges by how far their shop is from
 * the truck and returns only the number asked for.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ChallengeTests : EngineTest
{
    /// <summary>
    /// A challenge's only location is its shop's transform, which is placed at the given position.
    /// </summary>
    static ChallengeManager.Challenge At(string name, Vector3 shopPosition)
    {
        var shop = Make<ShopInfo>(name + " shop");
        shop.transform.position = shopPosition;
        return new ChallengeManager.Challenge { name = name, shop = shop };
    }

    [Fact]
    public void ClosestChallengesComeNearestShopFirst()
    {
        Make<sCarController>("Truck", c =>
        {
            c.gameObject.AddComponent<Rigidbody>();
            c.centerOfMassVisual = new GameObject("Center Of Mass").transform;
            c.player = -1;
            c.transform.position = new Vector3(100, 0, 0);
        });
        var manager = Make<ChallengeManager>("Job Board", m => m.challenges = new List<ChallengeManager.Challenge>
        {
            At("far", new Vector3(-200, 0, 0)),
            At("near", new Vector3(110, 0, 0)),
            At("middle", new Vector3(100, 0, 60)),
        });
        EngineLoop.Step();

        // The shops lie 10 (near), 60 (middle) and 300 (far) units from the truck at (100, 0, 0).
        // Asking for 2 therefore gives near, then middle, which is not the order the list was
        // built in.
        var closest = manager.GetClosestChallenges(2);

        Assert.Equal(new[] { "near", "middle" }, closest.Select(c => c.name));
    }
}
