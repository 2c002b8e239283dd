/*
 * Checks the campfire dog guy's dialog and reward flow through sDogGuyManager. Camper builds an
 * inactive guy with two dialog lines and a success line that an @doInline marker splits in two.
 * Finishing him turns on a reward and a bridge. The test talks him through, then builds a second
 * guy with the same id to show that a saved finish just applies his changes and removes him.
 */
using UnityEngine;
using Xunit;

public class DogTests : ShopTest
{
    /// <summary>A campfire man with his dog at (10, 0, 11.5): child 0 holds the talk point, a child hums.</summary>
    static DogGuy Camper(string id, GameObject reward, GameObject bridge)
    {
        var go = new GameObject("Dog guy " + id);
        // The guy stays inactive while his fields are set, so his startup code sees a complete
        // object once the test activates him.
        go.SetActive(false);
        go.transform.position = new Vector3(10, 0, 11.5f);
        Child(go.transform, "Body").localPosition = new Vector3(0, -0.5f, 0);
        Child(go.transform, "Humming").gameObject.AddComponent<AudioSource>();
        var dogGuy = go.AddComponent<DogGuy>();
        dogGuy.id = id;
        dogGuy.dogHead = Child(go.transform, "DogHead").gameObject;
        dogGuy.campfire = new GameObject("Campfire");
        dogGuy.dialog = new[] { "Nice night.", "Seen my dog?" };
        dogGuy.lastRequiredDialog = 1;
        // The test reads this back as the two lines on either side of the @doInline marker.
        dogGuy.successDialog = "There he is!@doInlineTake this.";
        dogGuy.inlineEnable = new[] { reward };
        dogGuy.toEnable = new[] { bridge };
        dogGuy.toDisable = new GameObject[0];
        dogGuy.areEnabled = new GameObject[0];
        dogGuy.areDisabled = new GameObject[0];
        return dogGuy;
    }

    [Fact]
    public void TalkingTheDogGuyThroughGivesHisRewardOpensTheWayAndIsSaved()
    {
        World(money: 0);
        var reward = new GameObject("Reward");
        reward.SetActive(false);
        reward.AddComponent<GiveItem>().itemIndex = 7;
        var bridge = new GameObject("Bridge");
        var first = Camper("A", reward, bridge);
        var second = Camper("B", null, new GameObject("Other"));
        // Both guys go to the manager, but only the first is activated; the second must stay off.
        Make<sDogGuyManager>("Dog guys", m => m.dogGuys = new[] { first, second });
        first.gameObject.SetActive(true);
        Out(new Vector3(10, 0, 10));
        Assert.False(second.gameObject.activeSelf);
        Assert.False(bridge.activeSelf);

        Press();
        // Sixty steps are about a second, which covers the turn before the first line shows.
        EngineLoop.Step(60); // he turns to the player for a second first
        Assert.Equal(new[] { "Nice night." }, ReadDialog());
        Assert.False(bridge.activeSelf);
        EngineLoop.Step(60);
        Press();
        EngineLoop.Step(60);
        Assert.Equal(new[] { "There he is!", "Take this." }, ReadDialog());

        Assert.True(bridge.activeSelf);
        // The reward's GiveItem puts item 7 in the guy's hands.
        Assert.Equal(7, items.heldItemIndex);
        // The finish is saved under the key deliveryDog followed by the guy's id.
        Assert.Equal(1, sSaveSystem.GetInt("deliveryDogA"));

        // On a later load the finished guy only applies his changes and leaves.
        bridge.SetActive(false);
        // Reusing id A makes this guy read the saved finish.
        var again = Camper("A", null, bridge);
        again.gameObject.SetActive(true);
        EngineLoop.Step();
        Assert.True(bridge.activeSelf);
        // A destroyed UnityEngine.Object compares as false, so this checks that the guy removed
        // himself.
        Assert.False(again);
    }
}
