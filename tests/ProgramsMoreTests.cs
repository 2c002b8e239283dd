/*
 * Drives whole screens through clicks and key taps to check three on-screen flows. The ending
 * terminal's reboot moves delivery progress aside, plays a scripted dialog and then returns to the
 * title scene. The developer tools opened from the desktop spawn, remove and tape the truck's
 * payload. The HUD shows hints and timed tutorial lines to a new player. Each test first rebuilds
 * the singletons and static fields it touches, since these persist between tests. It then steps
 * the engine loop a fixed number of frames before it reads state or pixels back.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The ending terminal's reboot choice and the developer tools on the computer.</summary>
public class ProgramsMoreTests : ScreenRig
{
    [Fact]
    public void RebootSetsTheResetEndingPlaysTheDialogUnpausedThenLoadsTheTitle()
    {
        // Build index 0 is registered as the title scene, so the final scene load has a target.
        SceneManager.RegisterScene(0, "Title", () => { });
        Make<sSaveSystem>("Save", s => s.saveName = "File1");
        // The static instance is cleared so that the manager made next becomes the one whose
        // ending is checked.
        EndingManager.instance = null;
        Make<EndingManager>("Endings", e => e.endingActivators = new[] { new GameObject("Off"), new GameObject("Reset"), new GameObject("Restored") });
        // Bob's delivery count starts at 3; the reboot is expected to copy it to a _restore key
        // and to zero the original.
        sSaveSystem.SetInt("deliveryNPCBob", 3);
        Make<sNPCInformation>("NPCs", n =>
        {
            // The first CSV column holds the keys and the second holds Bob's text, which matches
            // the single NPC named Bob below.
            n.dialogAsset = new TextAsset("key,Bob\nrow1,x\nrow2,x\ngreeting,Hi!\nsignoff,Bye!\nline0,Hello.\n");
            n.npcData = new System.Collections.Generic.List<sNPCInformation.NPC> { new sNPCInformation.NPC { name = "Bob", dialog = new System.Collections.Generic.List<string>() } };
        });
        var dialog = Make<sDialog>("Dialog", d => d.gameObject.AddComponent<AudioSource>());
        var scripted = Make<ScriptedDialog>("Reboot Dialog", s =>
        {
            // The activator is the dialog object itself, while the trigger sits 50 m away, far
            // beyond the 1 m trigger distance.
            s.activator = s.transform;
            s.triggerDistance = 1;
            s.triggers = new System.Collections.Generic.List<ScriptedDialog.DialogTrigger>
            {
                new ScriptedDialog.DialogTrigger { trigger = new GameObject("Trigger").transform, dialog = "Rebooting.\nHello?" }
            };
            s.triggers[0].trigger.position = new Vector3(50, 0, 0);
        });
        var terminal = Program<ChooseExe>(c =>
        {
            // The terminal gets a low-pass filter and a HUD object; the HUD is expected to be
            // active again once the reboot dialog plays.
            c.gameObject.AddComponent<AudioLowPassFilter>();
            c.hudObject = new GameObject("HUD");
            c.SDUnitScreenText = "The units\nthink";
        });
        // Past the boot, which EndingTests runs.
        Set(terminal, "introDone", true);
        Set(terminal, "drawTitle", true);
        Set(terminal, "status", "startup complete");
        EngineLoop.Step(70);
        // The clicks follow the terminal's menu at fixed canvas points, with 40 frames between the
        // first and second clicks.
        Click(100, 181);
        EngineLoop.Step(40);
        Click(100, 213);
        Click(100, 226);
        EngineLoop.Step();
        // One frame after the last click, the ending is already reset and the save keys have
        // moved.
        Assert.Equal(EndingManager.Ending.reset, EndingManager.instance.currentEnding);
        Assert.Equal(3, sSaveSystem.GetInt("deliveryNPCBob_restore"));
        Assert.Equal(0, sSaveSystem.GetInt("deliveryNPCBob"));
        // After 320 frames the game is unpaused, the HUD is back on and the scripted dialog shows
        // its first line.
        EngineLoop.Step(320);
        Assert.False(PauseSystem.paused);
        Assert.True(terminal.hudObject.activeSelf);
        Assert.True(dialog.dialogStarted);
        Assert.Equal("Rebooting.", dialog.currentLine);
        EngineLoop.Step(100);
        // Each enter advances one line of the newline-separated dialog; after the last line the
        // dialog closes and the title scene at index 0 is active.
        Tap("<Keyboard>/enter");
        EngineLoop.Step(100);
        Assert.Equal("Hello?", dialog.currentLine);
        Tap("<Keyboard>/enter");
        EngineLoop.Step(3);
        Assert.False(dialog.dialogStarted);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(6, sSaveSystem.GetInt("deliveryCurrentLastMapBuildIndex"));
        Assert.Empty(errors);
    }
}

/// <summary>The developer tools' payload and tape buttons, on the delivery scene's computer.</summary>
public class DevToolsCargoTests : DeliveryTest
{
    [Fact]
    public void DevToolsSpawnAndRemoveTheTruckPayloadAndTapeIt()
    {
        Make<InterSceneData>("InterSceneData");
        World();
        // Static cheat state is cleared and the upgrades component is disabled, so neither acts on
        // the truck during the test.
        sCheatManager.cheats = null;
        Make<sCheatManager>("Cheats");
        Make<TruckUpgrades>("Upgrades", u => u.enabled = false);
        var crate = PackagePrefab();
        // The name is kept so the spawned copy can be found under the payload pivot with Unity's
        // (Clone) suffix.
        crate.name = "PAYLOAD Crate";
        DesktopDotExe desktop = null;
        var board = Board(b =>
        {
            desktop = b.gameObject.AddComponent<DesktopDotExe>();
            desktop.spriteSheet = b.spriteSheet;
            // Icon builds a visible desktop file at column x with the given type and data.
            DesktopDotExe.File Icon(string name, DesktopDotExe.FileType type, float x, string data) =>
                new DesktopDotExe.File(null, null) { name = name, type = type, position = new Vector2(x, 0), data = data, visible = true };
            // File 0 is the trash folder and file 1 is the dev program, which OpenFile later opens
            // by name.
            desktop.files = new System.Collections.Generic.List<DesktopDotExe.File> { Icon("trash", DesktopDotExe.FileType.folder, 0, ""), Icon("dev", DesktopDotExe.FileType.exe, 1, "listener_Dev") };
            desktop.trash = new DesktopDotExe.Folder(desktop.files[0]);
            desktop.widgets = new System.Collections.Generic.List<DesktopDotExe.Widget>();
            // Program index 1 is the desktop, so SetMenu(1) below opens it.
            b.GetComponent<ScreenSystem>().programs = new ScreenProgram[] { b, desktop };
            var dev = Make<sDevTools>("Dev", t =>
            {
                t.payloads = new System.Collections.Generic.List<GameObject> { crate };
                t.hudDisplay = new GameObject("HUD display").AddComponent<MeshRenderer>();
                t.freeCam = Make<sFreeCam>("Free cam", f =>
                {
                    f.cam = f.gameObject.AddComponent<Camera>();
                    f.target = new GameObject("Target").transform;
                    f.hudDisplay = new GameObject("Free cam HUD").AddComponent<MeshRenderer>().gameObject;
                });
            });
            dev.transform.SetParent(b.transform);
        });
        var pivot = board.payloadParent;
        // A tape entry is registered in the item list before the tape control is pressed.
        guy.GetComponentInChildren<sItemManager>().itemInfo = new[] { new sItemManager.ItemInfo { name = "tape" } };
        var straps = Straps(pivot);
        EngineLoop.Step();
        board.screenSystem.SetMenu(1);
        board.screenSystem.OpenMenu();
        EngineLoop.Step();
        desktop.OpenFile("dev");
        EngineLoop.Step(60);

        Click(130, 28);
        Click(120, 200);
        EngineLoop.Step();
        // The first two clicks spawn one crate copy whose rigidbodies are all tagged Package, and
        // the next click removes it again.
        Assert.Equal(1, pivot.childCount);
        Assert.Equal("PAYLOAD Crate(Clone)", pivot.GetChild(0).name);
        Assert.All(pivot.GetComponentsInChildren<Rigidbody>(), rb => Assert.Equal("Package", rb.gameObject.tag));
        Click(120, 216);
        EngineLoop.Step();
        Assert.Equal(0, pivot.childCount);

        // Reopening the panel and pressing the tape control turns on the straps' line and records
        // WasTaped in the inter-scene data.
        Click(120, 200);
        Click(130, 28);
        Click(170, 114);
        EngineLoop.Step();
        Assert.True(straps.line.enabled);
        Assert.True(InterSceneData.GetBool("WasTaped", false));
    }
}

/// <summary>The first-delivery and inventory hints drawn on the HUD.</summary>
public class TutorialHintTests : DeliveryTest
{
    /// <summary>
    /// The HUD renderer, captured in World so that KeyAt can read text back from it.
    /// </summary>
    MiniRenderer R;

    /// <summary>The world and board, with the HUD's 8x8 font read back by TruckRig.TextAt and a key per control.</summary>
    jobBoard Scene()
    {
        World(h =>
        {
            // The font sheet gets the same coordinate colours as RendererTests' sheet, so each
            // drawn pixel shows which glyph cell it came from.
            R = h.GetComponent<MiniRenderer>();
            R.fontSheet = new Texture2D(256, 256);
            for (int y = 0; y < 256; y++)
                for (int x = 0; x < 256; x++)
                    ((Texture2D)R.fontSheet).SetPixel(x, 255 - y, new Color(x / 255f, y / 255f, 0.5f, 1));
        });
        // Each control gets one mapping whose keyboard text is the key name and whose single frame
        // is an 8x8 cell, so a hint's key can be read back as text.
        var keys = new[] { "E", "Q", "TAB", "R", "M", "WASD", "AD" };
        Object.FindFirstObjectByType<sControlsDisplay>().mappings = System.Array.ConvertAll(keys, k =>
            new sControlsDisplay.Mapping { label = k, keyboard = k, frames = new System.Collections.Generic.List<Rect> { new Rect(0, 0, 8, 8) } });
        return Board();
    }

    /// <summary>
    /// A key of n glyphs is read from n × 8 + 8 px left of the canvas centre, so TAB starts 32 px
    /// left of it, on the row 12 px above the bottom; up raises the row for a second hint line.
    /// </summary>
    string KeyAt(string key, int up = 0) => TruckRig.TextAt(R, R.width / 2 - key.Length * 8 - 8, R.height - 12 - up);

    [Fact]
    public void FirstDeliveryHintsDriveAndInfoOnTheWayThenGetOutAtTheShop()
    {
        var board = Scene();
        Make<FirstDeliveryTutorial>("First delivery");
        EngineLoop.Step(70);
        // No E hint shows before a job is taken.
        Assert.Equal("", KeyAt("E"));

        board.screenSystem.SetMenu(0);
        board.screenSystem.OpenMenu();
        EngineLoop.Step(60);
        Click(60, 60);
        Click(164, 232);
        EngineLoop.Step(200);
        Click(226, 210);
        EngineLoop.Step();
        // Taking the job sets progress to 1 and shows the WASD hint with the TAB hint 14 px above
        // it.
        Assert.Equal(1, board.progress);
        Assert.Equal(("WASD", "TAB"), (KeyAt("WASD"), KeyAt("TAB", 14)));

        // The body is made kinematic and both the transform and the rigidbody positions are set,
        // so physics neither moves the truck nor undoes the move.
        car.rb.isKinematic = true;
        car.transform.position = car.rb.position = new Vector3(0, 1, -5);
        EngineLoop.Step();
        Assert.Equal("E", KeyAt("E"));
    }

    [Fact]
    public void InventoryHintSaysGetOutThenHoldTheInventoryNearItsSpot()
    {
        Scene();
        // The guy carries item 3, the tutorial's key item, and the hint sits at the truck within
        // its 15 m distance.
        guy.GetComponentInChildren<sItemManager>().inventory.Add(3);
        Make<InventoryTutorial>("Inventory hint", t => { t.keyItem = 3; t.distance = 15; }).transform.position = car.transform.position;
        EngineLoop.Step(70);
        Assert.Equal("E", KeyAt("E"));

        car.rb.isKinematic = true;
        car.transform.position = car.rb.position = new Vector3(0, 1, -10);
        // Use gets the guy out of the truck, after which the hint switches to TAB.
        Use();
        EngineLoop.Step(30);
        Assert.True(car.GuyActive);
        Assert.Equal("TAB", KeyAt("TAB"));
    }
}

/// <summary>The HUD's tutorial lines for a new game.</summary>
public class HudTutorialTests : DeliveryTest
{
    [Fact]
    public void ANewGameShowsEachTutorialLineAfterThePreviousOnesDuration()
    {
        World(h =>
        {
            h.skipTutorial = false;
            // Two lines of 2 s each, shown in order.
            h.tutorial = new[] { new sHUD.Dialog { text = "Drive to town", duration = 2 }, new sHUD.Dialog { text = "Pick a job", duration = 2 } };
        });
        string Shown()
        {
            var shown = new System.Collections.Generic.List<string>();
            // The particles field is private, so reflection reads the list and then each entry's s
            // field for its text.
            foreach (var p in (System.Collections.IList)typeof(sHUD).GetField("particles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(hud))
                shown.Add((string)p.GetType().GetField("s", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).GetValue(p));
            return string.Join("|", shown);
        }
        // Nothing shows for the first 110 frames; by frame 130 the first line is up, by 250 both
        // are up, and by 550 both have expired.
        EngineLoop.Step(110);
        Assert.Equal("", Shown());
        EngineLoop.Step(20);
        Assert.Equal("Drive to town", Shown());
        EngineLoop.Step(120);
        Assert.Equal("Drive to town|Pick a job", Shown());
        EngineLoop.Step(300);
        Assert.Equal("", Shown());
    }
}
