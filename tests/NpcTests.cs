/*
 * Tests NPC dialog built from a CSV sheet, where sNPCInformation gives each character a greeting,
 * a sign-off, a voice and a current line saved per character. Shopkeeper, sign and fuel-clerk
 * components speak through the HUD dialog, which ReadDialog collects line by line. The tests cover
 * lines advancing into the save, characters going dead past their lines and coming back under the
 * restore ending, signs split into sentences, and a partial fuel payment assembled from
 * transaction lines.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class NpcTests : ShopTest
{
    /// <summary>The dialog sheet as sNPCInformation reads it: rows 0–2 headers, 3 greetings, 4 sign-offs, 5+ lines; column i + 1 is character i.</summary>
    static string Sheet(int lines)
    {
        // Bob is column 1 and Ann column 2, and each of Bob's line cells holds two sentences,
        // which the dialog shows as separate lines.
        var s = "key,Bob,Ann\nvoice,low,high\nnote,,\ngreeting,Hey.,Hello.\nsign-off,Later.,Bye now.\n";
        // The row key is the line number, so Bob's line i reads "Bob i. Stay warm!".
        for (int i = 0; i < lines; i++) s += i + ",Bob " + i + ". Stay warm!,Ann " + i + "\n";
        return s;
    }

    /// <summary>
    /// The clips are only compared by reference to tell which voice a speaker was given.
    /// </summary>
    static readonly AudioClip Normal = AudioClip.Create("normal", 441, 1, 44100, false);
    static readonly AudioClip Broken = AudioClip.Create("broken", 441, 1, 44100, false);

    static sNPCInformation People(int lines = 3) => Make<sNPCInformation>("NPC info", n =>
    {
        n.dialogAsset = new TextAsset(Sheet(lines));
        n.npcData = new List<sNPCInformation.NPC> { new() { name = "Bob", dialog = new() }, new() { name = "Ann", dialog = new() } };
        n.normalVoice = Normal;
        n.brokenVoice = Broken;
    });

    [Fact]
    public void AShopkeeperSaysHisSheetLineThenSignsOffAndTheLineAdvancesInTheSave()
    {
        World(money: 0);
        var info = People();
        var bob = Person("Bob", new Vector3(10, 0, 11));
        var shop = bob.AddComponent<sShopNPC>();
        shop.camTarget = Child(bob.transform, "CamTarget").gameObject;
        bob.SetActive(true);
        Out(new Vector3(10, 0, 10));

        Press();
        Assert.Equal(new[] { "Hey.", "Bob 0.", "Stay warm!" }, ReadDialog());
        Assert.Same(Normal, shop.talkSound);
        Assert.False(shop.camTarget.activeSelf);
        Walk(new Vector3(10, 0, 10));
        EngineLoop.Step(60);
        Press();
        // Talking again after the first exchange gives only the sign-off.
        Assert.Equal(new[] { "Later." }, ReadDialog());

        // StepLines advances whoever spoke, and only Bob talked, so only his saved index rises to
        // 1.
        info.StepLines();
        Assert.Equal(1, sSaveSystem.GetInt("deliveryNPCBob"));
        Assert.Equal(0, sSaveSystem.GetInt("deliveryNPCAnn"));
        Object.Destroy(info.gameObject);
        info = People();
        EngineLoop.Step(2);
        Assert.Equal("Hey.\nBob 1.\nStay warm!", info.GetLineDelivery(0));

        // An empty cell gives an empty line, which still marks the step.
        info.npcData[1].dialog[0] = "";
        Assert.Equal("", info.GetLine(1, false));
        // The step flag is saved under deliveryNPCAnn_stepDialog even though the line is empty.
        Assert.True(sSaveSystem.GetBool("deliveryNPCAnn_stepDialog"));
    }

    [Fact]
    public void PastTheEndingLinesACharacterIsDeadUntilTheRestoreEndingBringsHimBack()
    {
        Basics();
        var box = Make<sDialog>("Dialog", d => d.gameObject.AddComponent<AudioSource>());
        // With a 15-line sheet, a saved 12 loads as dialogLine 11 and Bob counts as dead.
        sSaveSystem.SetInt("deliveryNPCBob", 12);
        var info = People(15);
        EngineLoop.Step(2);
        Assert.Equal(11, info.npcData[0].dialogLine);
        Assert.True(info.IsDead(0));
        Assert.Equal("...", info.GetGreeting(0));
        Assert.Equal("Have an Easy Day", info.GetSignOff(0));
        Assert.Same(Broken, info.GetVoice(0));
        // The broken voice does not switch the dialog box to vowels-only.
        Assert.False(box.vowelsOnly);
        Assert.Same(Normal, info.GetVoice(1));

        // Restore: Bob, dead in the save, and Ann, dead when the reset backed her up, both come back at line 13.
        EngineLoop.Reset();
        Basics(EndingManager.Ending.restore);
        Make<sDialog>("Dialog", d => d.gameObject.AddComponent<AudioSource>());
        sSaveSystem.SetInt("deliveryNPCBob", 10);
        // Once applied, Ann's backup key is removed and her live key is rewritten as 13.
        sSaveSystem.SetInt("deliveryNPCAnn_restore", 10);
        info = People(15);
        EngineLoop.Step(2);
        Assert.Equal(13, info.npcData[0].dialogLine);
        Assert.Equal(13, info.npcData[1].dialogLine);
        Assert.Equal(13, sSaveSystem.GetInt("deliveryNPCAnn"));
        Assert.False(sSaveSystem.HasKey("deliveryNPCAnn_restore"));
    }

    [Fact]
    public void ASignReadsOutOneSentenceALineAndHoldsThePlayerMeanwhile()
    {
        World(money: 0);
        var sign = Person("Sign", new Vector3(10, 0.5f, 11));
        // Three sentences become three dialog lines.
        sign.AddComponent<sInfoDialog>().text = "Snow ahead. Drive slow! Ok?";
        sign.SetActive(true);
        Out(new Vector3(10, 0, 10));

        Press();
        EngineLoop.Step(2);
        // The player's controller is off while the sign is read and back on when the reading ends.
        Assert.False(guy.GetComponent<sCharacterController>().enabled);
        Assert.False(hud.dialog.vowelsOnly);
        Assert.Equal(new[] { "Snow ahead.", "Drive slow!", "Ok?" }, ReadDialog());
        Assert.True(guy.GetComponent<sCharacterController>().enabled);
    }

    [Fact]
    public void AFuelClerkGreetsWithHisSheetLinesAndFillsWhatAShortPurseAllows()
    {
        World(money: 6, fuel: 24);
        People();
        Make<sRedactSDLines>("Redactions", r => r.lines = new[] { new Vector3Int(0, 0, 2) });
        var bob = Person("Bob", new Vector3(10, 0, 11.5f));
        var looks = bob.AddComponent<sNPCAppearence>();
        looks.changeTexture = false;
        Set(looks, "head", Child(bob.transform, "Head"));
        var npc = bob.AddComponent<sTransactionNPC>();
        npc.partialPayments = true;
        npc.dialog = new[] { "hi", "line", "$noPay ", "$price", "$partial", "$cantPay ", "bye" }
            .Select(t => new sTransactionNPC.Dialog { text = t }).ToArray();
        // The injector replaces dialog entry 1 with Bob's sheet greeting, line and sign-off,
        // adding the suffix after the line.
        bob.AddComponent<sTransactionDialogInjector>().lineIndex = 1;
        bob.GetComponent<sTransactionDialogInjector>().suffix = "Anything else?";
        // At 1.5 a liter the asked $15.00 covers 10 liters, but $6 buys only 4, taking fuel from
        // 24 to 28 and money to 0.
        bob.AddComponent<FuelPrice>().costPerLiter = 1.5f;
        bob.SetActive(true);
        Out(new Vector3(10, 0, 10));

        Press();
        // The $-prefixed entries become the price, shortfall and partial-fill lines rather than
        // being shown as written.
        Assert.Equal(new[] { "Hey.", "Bob 2.", "Stay warm!", "Anything else?", "That will cost $15.00",
            "You don't have enough funds.", "Your tank will be partially filled for $6.00", "Later." }, ReadDialog());
        Assert.Same(Normal, npc.talkSound);
        Assert.Equal(0f, hud.money);
        Assert.Equal(28f, hud.fuel);
    }
}
