/*
 * Runs a terminal-style program on the screen system: a boot intro, a logo reveal, then a menu
 * that lets the player open the SD unit, hydro dam or recovery screens and pick one of the
 * EndingManager endings. Setup starts StayPaused, which pauses the game again whenever it gets
 * unpaused, and IntroSequence, which scrolls boot text, sets introDone and then chains into
 * LogoSequence; LogoSequence sets status and drawTitle, which decide what DrawTitle shows. Draw
 * runs each frame and dispatches on phase, and every Button registers a navigation zone through
 * MouseOver and invokes its callback by name on mouse release. The ending callbacks set quitting
 * and run QuitToMenu or DoRebootDialog, which end by loading another scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using Unity.VisualScripting;
using System.Linq;

public class ChooseExe : ScreenProgram
{
    public GameObject menuCamera;

    [Space]
    public int introSceneIndex = 4;
    public int deliverySceneIndex = 1;
    public int racingSceneIndex = 2;
    
    /// <summary>
    /// Set at the end of IntroSequence; until then Draw skips the menu and lets the intro coroutine
    /// draw on its own.
    /// </summary>
    bool introDone;

    int phase = 0; //0 - title screen, 1 - SD Units, 2 - Hydro Dam, 3 - Recovery

    [TextArea(2,6)]
    public string SDUnitScreenText, HydroDamScreenText, RecoveryScreenText, introNonsenseText;

    [Space]
    public AudioClip startupSound;
    public AudioClip select, floppy, confirmChoice;

    public GameObject hudObject;

    /// <summary>
    /// Becomes true only after LogoSequence has finished its two-second reveal, so DrawTitle draws
    /// nothing in between.
    /// </summary>
    bool drawTitle;

    AudioSource source;
    /// <summary>
    /// DrawTitle compares this against the exact string "startup complete", which LogoSequence
    /// assigns; any other value is drawn as boot text, one line per '\n'.
    /// </summary>
    private string status = "initializing...";

    public TrainPass train;
    public Transform trainDestination;

    /// <summary>
    /// Added to the sprite-sheet row of both logo strips; Setup sets it to 176, and LogoSequence
    /// halves the source pitch only for that value.
    /// </summary>
    int titleLogoOffset;

    /// <summary>
    /// Cleared on every frame the title is drawn, so each info screen opens without its
    /// confirmation prompt.
    /// </summary>
    bool confirmation;

    /// <summary>
    /// Read only once, in Setup, so a disc gained later does not show until Setup runs on a fresh
    /// instance.
    /// </summary>
    bool hasBackupDisc;

    /// <summary>
    /// Seconds spent on the current info screen; DrawTitle resets it every frame, so leaving and
    /// re-entering a screen restarts its line reveal.
    /// </summary>
    float infoTimer;

    /// <summary>
    /// Line count revealed on the previous frame, shared by all three info screens and compared
    /// against the new count to play one tick per newly revealed line.
    /// </summary>
    float nlines;

    /// <summary>
    /// Makes Setup run its body once per instance, so the coroutines and the navigation object are
    /// not created twice.
    /// </summary>
    bool alreadySetup;

    /// <summary>
    /// Once set, Draw shows only the farewell screen, so no further buttons can fire.
    /// </summary>
    bool quitting;

    GamepadNavigation nav;

    /// <summary>
    /// Starts the pause watcher and the intro on its first call only; later calls return at once.
    /// </summary>
    public override void Setup()
    {
        if (alreadySetup) return;

        alreadySetup = true;

        screenSystem.Resume(1);

        
        // The one-second delay lets the screen system settle before the pause watcher records
        // programIndex.
        StartCoroutine(StayPaused(true));

        StartCoroutine(IntroSequence());
        // IntroSequence runs only up to its first yield inside StartCoroutine and touches source
        // three seconds later, so this assignment comes in time.
        source = GetComponent<AudioSource>();
        titleLogoOffset = 176;

        title = "easyco.";

        // The save stores a count per delivery item; any count above zero counts as having the
        // disc, and a missing key reads as 0.
        hasBackupDisc = sSaveSystem.GetInt("deliveryItemCountRecovery Disc", 0) > 0;

        // The navigation object is filled with zones by MouseOver during each Draw and plays the
        // select clip through this source.
        nav = new GamepadNavigation(this, source, select);
        // Kept hidden until DoRebootDialog turns it on for the reboot dialog.
        hudObject.SetActive(false);
    }

    public override void Resume() {
        // Drops the zones left over from before the program was resumed.
        nav.Clear();
    }

    /// <summary>
    /// Most of the os GUI code is in ScreenRenderer.cs, actually DRAW!
    /// </summary>
    public override void Draw()
    {
        // Reset every frame; Button raises it to 128 on hover and 160 while held.
        mouseIcon = 112; //default mouse icon, change to default when pressed

        // Input is read before this frame's buttons add their zones, and DoZones runs only after
        // all of them are added.
        nav.DoInput();
        

        
        if (quitting) {
            // The sprite is centred: 12 * 2 is half of its 48-pixel size.
            R.spr(48, 160, R.width / 2 - 12 * 2, R.height / 2 - 24 * 2, 48, 48);
            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
            R.fput(LocalizationDictionary.Translate("have an easy day"), R.width / 2, R.height / 2 + 16, 0, 13, 0, -1);
            // Alignment is put back to right after the centred line so the next text call is not
            // affected.
            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.right;

            nav.DoZones();
            return;
        }
        

        if (introDone)
        {
            if (phase == 0) {
                DrawTitle();
            }
            else if (phase == 1) {
                SDUnitScreen();
            }
            else if (phase == 2) {
                HydroDamScreen();
            }
            else if (phase == 3) {
                RecoveryScreen();
            }


            // Works from any info screen; on the title it only sets phase to 0 again.
            if (backButtonDown) {
                phase = 0;
            }
        }
        nav.DoZones();
    }

    void ToSDScreen() {
        phase = 1;
    }
    void ToHydroScreen() {
        phase = 2;
    }

    void ToRecoveryScreen() {
        phase = 3;
    }

    void ToMenuScreen() {
        phase = 0;
    }

    /// <summary>
    /// The first reboot (when the ending was not already reset) stops every coroutine and plays the
    /// in-game reboot dialog; a repeated reboot goes straight to scene 0. The check must come
    /// before SetEnding, which overwrites currentEnding.
    /// </summary>
    void DoRebootEnding() {
        bool recovery = false;
        if(EndingManager.instance.currentEnding != EndingManager.Ending.reset) {
            recovery = true;
        }
        EndingManager.instance.SetEnding(EndingManager.Ending.reset);
        if (recovery) {
            // Ends StayPaused and any running intro, so nothing pauses the game again while the
            // dialog plays.
            StopAllCoroutines();
            StartCoroutine(DoRebootDialog(0));
        }
        else {
            StartCoroutine(QuitToMenu(0));
        }
    }

    void DoShutdownEnding() {
        EndingManager.instance.SetEnding(EndingManager.Ending.shutdown);
        StartCoroutine(QuitToMenu(0));
    }

    void DoRecoveryEnding() {
        EndingManager.instance.SetEnding(EndingManager.Ending.restore);
        // The restore ending loads build index 10 instead of 0.
        StartCoroutine(QuitToMenu(10));
    }

    /// <summary>
    /// Shows the farewell screen for four real seconds, writes a start checkpoint into the save and
    /// loads nextScene. The realtime wait runs no matter what Time.timeScale is.
    /// </summary>
    IEnumerator QuitToMenu(int nextScene) {
        quitting = true;
        source.PlayOneShot(confirmChoice);
        yield return new WaitForSecondsRealtime(4f);

        //spawn the player in the hallway

        Vector3 point = new Vector3(-0.84f, 32.54f, 153.50f);
        sSaveSystem.SetVector3("deliveryCurrentCheckpointPosition", point);
        sSaveSystem.SetInt("deliveryCurrentLastMapBuildIndex", 6);


        // A single unconditional toggle, unlike DoRebootDialog, which checks PauseSystem.paused
        // first.
        PauseSystem.pauseSystem.TogglePaused();

        SceneManager.LoadScene(nextScene);
    }


    /// <summary>
    /// Shows the farewell, unpauses, shows the HUD, moves the first scripted-dialog trigger onto
    /// the scripted dialog's own position, then waits for the dialog to end before saving the
    /// checkpoint and loading nextScene.
    /// </summary>
    IEnumerator DoRebootDialog(int nextScene) {
        quitting = true;
        source.PlayOneShot(confirmChoice);
        yield return new WaitForSecondsRealtime(4f);

        sDialog dialog = FindFirstObjectByType<sDialog>();
        ScriptedDialog scriptedDialog = FindFirstObjectByType<ScriptedDialog>();

        PauseSystem.pauseSystem.TogglePaused();

        yield return new WaitForSecondsRealtime(1f);
        hudObject.SetActive(true);

        scriptedDialog.triggers[0].trigger.transform.position = scriptedDialog.transform.position;

        // One frame passes between moving the trigger and the first dialogStarted check.
        yield return null;

        // Unpauses on every frame while waiting; if dialogStarted is already false on the first
        // check, the loop ends at once.
        while (true) {
            if (PauseSystem.paused)
                PauseSystem.pauseSystem.TogglePaused();
            if(!dialog.dialogStarted) {
                break;
            }
            yield return null;
        }

        //spawn the player in the hallway
        Vector3 point = new Vector3(-0.84f, 32.54f, 153.50f);
        sSaveSystem.SetVector3("deliveryCurrentCheckpointPosition", point);
        sSaveSystem.SetInt("deliveryCurrentLastMapBuildIndex", 6);
        // Unpauses once more so the next scene does not load paused.
        if (PauseSystem.paused)
            PauseSystem.pauseSystem.TogglePaused();

        SceneManager.LoadScene(nextScene);
    }

    void SDUnitScreen() {
        infoTimer += Time.unscaledDeltaTime;
        float textX = 32;
        float textY = 16;


        
        string[] text = LocalizationDictionary.Translate(SDUnitScreenText).Split('\n');
        int nlines = (int)(infoTimer * 4);
        for (int i = 0; i < Mathf.Min(nlines, text.Length); i++) {
            R.fput(text[i], textX, textY + i * 10);
        }

        if(infoTimer * 4 < text.Length ) {
            if(this.nlines != nlines) {
                
                // this.nlines still holds the old count, which is the index of the first line
                // revealed this frame (clamped to the last line); a blank line stops the sound,
                // leaving a silent gap.
                if(text[Mathf.Min((int)this.nlines, text.Length - 1)] != "") {
                    PlayRandomTick();
                }
                else {
                    source.Stop();
                }
                this.nlines = nlines;
            }
            // Returning here keeps the buttons hidden until every line has been revealed.
            return;
        }

        // Moves the prompt area down to y 186, so the two buttons sit at 210 and 222.
        textY += 170;

        // Rebooting takes two clicks: the first only sets confirmation, the second calls
        // DoRebootEnding.
        if (confirmation) {
            R.fput(LocalizationDictionary.Translate("Reboot?\nSome personality may be lost."), textX, textY);
            Button("Cancel", textX, textY + 24, nameof(stopConfirmation));
            Button("Reboot", textX, textY + 36, nameof(DoRebootEnding));
        }
        else {
            Button("Reboot SD Units", textX, textY + 24, nameof(startConfirmation));
            Button("Back", textX, textY + 36, nameof(ToMenuScreen));
        }
    }

    /// <summary>
    /// Works like SDUnitScreen, with its own text and a two-step shutdown that calls
    /// DoShutdownEnding.
    /// </summary>
    void HydroDamScreen() {
        infoTimer += Time.unscaledDeltaTime;
        float textX = 32;
        float textY = 16;



        string[] text = LocalizationDictionary.Translate(HydroDamScreenText).Split('\n');
        int nlines = (int)(infoTimer * 4);
        for (int i = 0; i < Mathf.Min(nlines, text.Length); i++) {
            R.fput(text[i], textX, textY + i * 10);
        }

        if (infoTimer * 4 < text.Length) {
            if (this.nlines != nlines) {

                if (text[Mathf.Min((int)this.nlines, text.Length - 1)] != "") {
                    PlayRandomTick();
                }
                else {
                    source.Stop();
                }
                this.nlines = nlines;
            }
            return;
        }

        textY += 170;

        if (confirmation) {
            R.fput(LocalizationDictionary.Translate("Shutdown?\nAll shopkeepers will shut down."), textX, textY);
            Button("Cancel", textX, textY + 24, nameof(stopConfirmation));
            Button("Shutdown", textX, textY + 36, nameof(DoShutdownEnding));
        }
        else {
            Button("Shutdown Hydro Dam", textX, textY + 24, nameof(startConfirmation));
            Button("Back", textX, textY + 36, nameof(ToMenuScreen));
        }
    }

    /// <summary>
    /// Uses the same line reveal as the other info screens, but restoring has no confirmation step:
    /// one click calls DoRecoveryEnding.
    /// </summary>
    void RecoveryScreen() {
        infoTimer += Time.unscaledDeltaTime;
        float textX = 32;
        float textY = 16;

        string[] text = LocalizationDictionary.Translate(RecoveryScreenText).Split('\n');
        int nlines = (int)(infoTimer * 4);
        for (int i = 0; i < Mathf.Min(nlines, text.Length); i++) {
            R.fput(text[i], textX, textY + i * 10);
        }

        if (infoTimer * 4 < text.Length) {
            if (this.nlines != nlines) {

                if (text[Mathf.Min((int)this.nlines, text.Length - 1)] != "") {
                    PlayRandomTick();
                }
                else {
                    source.Stop();
                }
                this.nlines = nlines;
            }
            return;
        }

        textY += 170;

        Button("Repair and Restore SD Units", textX, textY + 24, nameof(DoRecoveryEnding));
        Button("Back", textX, textY + 36, nameof(ToMenuScreen));

    }
    /// <summary>
    /// Shows the boot status text until LogoSequence finishes the startup, draws nothing while the
    /// logo animates, then draws the logo and the choices for the current state.
    /// </summary>
    void DrawTitle()
    {

        if (status != "startup complete") {

            string[] lines = status.Split('\n');

            for (int i = 0; i < lines.Length; i++) {
                R.fput(lines[i], 32, 128 + i * 10);
            }

            // The cursor goes on the line just below the last status line.
            BlinkingCursor(32, 128 + lines.Length * 10);

            return;
        }



        // Blank while LogoSequence draws the reveal itself.
        if (!drawTitle) return;

        //draws "easyco."
        R.spr(0, 32 + titleLogoOffset, R.width / 2 - 112-26, 48, 224, 64);
        // 224 is the strip width, so R.width / 2 - 112 centres the logo and the extra 26 shifts it
        // left.
        R.spr(0, 96 + titleLogoOffset, R.width / 2 - 112-26, 48, 224, 64);

        //move to another screen
        float x = 32;

        

        float y = 160;

        // Only one of three menus is shown: with the disc, just recovery; after a shutdown ending,
        // a Leave button that runs the shutdown ending again; otherwise the SD unit and hydro
        // screens.
        if (hasBackupDisc) {
            R.fput(LocalizationDictionary.Translate("Recovery Disc: Detected"), x, y + 18 - 24);
            Button("SD Unit Recovery", x, y + 18, nameof(ToRecoveryScreen));
        }
        else if(EndingManager.instance.currentEnding == EndingManager.Ending.shutdown) {
            R.fput(LocalizationDictionary.Translate("Recovery Disc: Unavailable"), x, y + 18 - 24);

            R.fput(LocalizationDictionary.Translate("Services Offline\nRunning on backup power"), x, y + 18 - 12);
            Button("Leave", x, y + 18 + 12, nameof(DoShutdownEnding));

        }
        else
        {
            R.fput(LocalizationDictionary.Translate("Recovery Disc: Unavailable"), x, y + 18 - 24);
            Button("SD Units", x, y + 18, nameof(ToSDScreen));
            Button("Hydro Power", x, y + 18 + 12, nameof(ToHydroScreen));
        }

        infoTimer = 0;
        BlinkingCursor(x, y + 60);

        confirmation = false;

    }

    void stopConfirmation() {
        confirmation = false;
    }

    void startConfirmation() {
        confirmation = true;
    }

    /// <summary>
    /// Draws a menu label, and on hover indents it 4 px with a '&gt;' prefix; while the mouse is
    /// held the indent is undone. On mouse release it calls the callback by name through
    /// MonoBehaviour.Invoke, so the callers pass nameof to keep the names matching.
    /// </summary>
    bool Button(string label, float x, float y, string callback)
    {

        bool over = false;

        label = LocalizationDictionary.Translate(label);

        //if mouse button over program icon
        if (MouseOver(x, y - 1, Mathf.Max(label.Length * 8, 160), 10))
        {
            mouseIcon = 128; //show the mouse pressing the option

            x += 4;

            label = ">"+label;

            over = true;
            
            if (mouseButton)
            {
                x -= 4;
                mouseIcon = 160; //mouse is held while over button

            }

            //start the program we selected
            if (mouseButtonUp)
            {
                Invoke(callback, 0f);
            }
        }
        R.fput(label, x, y, 0, 13);

        return over;
    }

    /// <summary>
    /// Strict comparisons leave the box edges out of the hit test. It also adds the box to the
    /// navigation zones, so each Button drawn in a frame adds one zone.
    /// </summary>
    bool MouseOver(float x, float y, float w, float h)
    {
        //code from IconApp.cs
        bool xover = mouse.x > x && mouse.x < x + w;
        bool yover = mouse.y > y && mouse.y < y + h;

        nav.Add(x, y, w, h);

        return xover && yover;
    }

    /// <summary>
    /// Unlike the other overload, this one adds no navigation zone.
    /// </summary>
    bool MouseOver(Rect r)
    {
        bool xover = mouse.x > r.x && mouse.x < r.x + r.width;
        bool yover = mouse.y > r.y && mouse.y < r.y + r.height;

        return xover && yover;
    }

    /// <summary>
    /// Wait for three seconds, then play the startup noise
    /// while the intro text scrolls by
    /// </summary>
    IEnumerator IntroSequence()
    {
        float timer = 0;
        while (timer < 3f) { //AudioSync functionality from AudioSync.cs
            BlinkingCursor(16, 16);
            yield return null;
            timer += Time.unscaledDeltaTime;
        }

        yield return null;
        // Plays whatever clip the source holds at this point; PlayRandomTick later swaps it for
        // floppy.
        source.Play();

        string[] lines = introNonsenseText.Split('\n');
        int pline = 0;

        timer = 0;
        while (timer < 5f) { //AudioSync functionality from AudioSync.cs
            int nlines = (int) Mathf.Lerp(0, lines.Length, timer / 5f);

            int start = Mathf.Max(0, nlines - 30);

            pline = nlines - start;


            for (int l = 0; l < nlines - start; l++) {
                R.fput(lines[l + start], 0, 16 + l * 12);
            }
            yield return null;
            timer += Time.unscaledDeltaTime;
        }

        yield return null;

        if (source.isPlaying) source.Stop();

        introDone = true;

        yield return null;
        yield return new WaitForSecondsRealtime(1);

        StartCoroutine(LogoSequence());
    }

    /// <summary>
    /// Plays the floppy clip from a random whole second: Range(0, 26) gives 0 to 25, and integer
    /// division by 2 turns that into 0 to 12.
    /// </summary>
    void PlayRandomTick() {
        if(source.clip != floppy) {
            source.clip = floppy;
        }
        if (!source.isPlaying) {
            source.Play();
        }
        source.time = UnityEngine.Random.Range(0, 26) / 2;
    }

    /// <summary>
    /// Show the easyco Logo, play a sound
    /// </summary>
    IEnumerator LogoSequence() {

        status = "startup complete";

        source.Stop();
        GetComponent<AudioLowPassFilter>().enabled = false;
        source.PlayOneShot(startupSound);
        if (titleLogoOffset == 176) {
            // The pitch stays on the source, so later ticks and one-shot sounds from it also play
            // at half pitch.
            source.pitch = 0.5f;
        }

        float time = 2f;
        float timer = 0;
        while (timer < time)
        {
            R.spriteSheet = spriteSheet;
            // lerp climbs from 0 to 128, so the first strip grows to 64 px in the first second and
            // the second strip in the next; at 1.5 s lerp is 96, so the strips are 64 and 32 px
            // tall.
            float lerp = Mathf.Lerp(0, 128, timer / time);

            //reveal the easyco logo
            R.spr(0, 32 + titleLogoOffset, R.width / 2 - 112 - 26, 48, 224, Mathf.Min(64, lerp));
            R.spr(0, 96 + titleLogoOffset, R.width / 2 - 112 - 26, 48, 224, Mathf.Max(0, lerp - 64));

            yield return null;
            timer += Time.unscaledDeltaTime;
        }
        drawTitle = true;
    }

    IEnumerator AddStatus(string s, float delay) {
        status += s;

        yield return new WaitForSecondsRealtime(delay);
    }

    /// <summary>
    /// Have a blinking cursor at x,y
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    void BlinkingCursor(float x, float y)
    {
        // The blink period is 0.4 s, with the cursor shown for the first half; at unscaledTime 1.1
        // the remainder is 0.3, so it is hidden.
        if (Time.unscaledTime % 0.4f < 0.2f)
            R.put("_", x, y);
    }

    /// <summary>
    /// Will pause the game when unpaused (should we go to HOME screen)
    /// </summary>
    /// <param name="delay"></param>
    /// <returns></returns>
    IEnumerator StayPaused(bool delay)
    {
        if (delay)
            yield return new WaitForSecondsRealtime(1f);

        float index = screenSystem.programIndex;

        while (true)
        {
            yield return new WaitUntil(() => { return !PauseSystem.paused; });

            if(index == 0 && screenSystem.programIndex == 0) {
                screenSystem.Resume(1);
            }

            yield return new WaitForSecondsRealtime(0.11f);

            if (!PauseSystem.paused) 
                PauseSystem.pauseSystem.TogglePaused();

            index = screenSystem.programIndex;
        }
    }

    /// <summary>
    /// Will unpause the game if paused (don't pause the game when we leave this app)
    /// </summary>
    /// <returns></returns>
    IEnumerator StayUnpaused()
    {
        while (true)
        {
            yield return new WaitUntil(() => { return PauseSystem.paused;  });
            PauseSystem.pauseSystem.TogglePaused();
        }
    }
}
