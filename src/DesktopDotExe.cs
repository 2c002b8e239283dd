/*
 * Runs a desktop screen: icons on a tile grid that can be double-clicked, dragged and dropped into
 * folders, widgets drawn through callbacks, and at most one window that slides in and either shows
 * text or passes each frame to a child object. Awake swaps serialized folder entries for Folder
 * objects, and Setup then gives every file its renderer and desktop references. Each Draw reads
 * gamepad input first, handles the back button, widgets, icons, the dragged file and the window,
 * and calls nav.DoZones last. Every MouseOver call during the frame registers its rectangle as a
 * gamepad target, so DoZones sees that frame's hover tests and then clears them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Dynamic;
using System.Linq;
using UnityEngine.AI;
using UnityEngine.InputSystem;

public class DesktopDotExe: ScreenProgram {
    AudioSource source;
    public AudioClip select;
    public AudioClip error;
    /// <summary>
    /// Desktop icons. Draw walks this list from last to first. A file being dragged is taken out of
    /// the list until it is dropped.
    /// </summary>
    public List<File> files;
    [Space]
    public List<Widget> widgets;
    /// <summary>
    /// While set, that widget's Draw moves it with the mouse. On release, Draw puts it at index 0
    /// of widgets and clears this field.
    /// </summary>
    private Widget heldWidget;
    [Space]
    public Folder trash;
    /// <summary>
    /// The file following the mouse. While it is set, widgets are not drawn and no icon gets
    /// collision, click or drag handling.
    /// </summary>
    private File heldFile;
    sWeatherSystem weather;
    sDayNightCycle dayNightCycle;
    sControlsDisplay controls;
    public Texture altSpriteSheet;
    /// <summary>
    /// Setup stores the renderer's sheet here so DrawWeatherWidget can put it back after switching
    /// to altSpriteSheet.
    /// </summary>
    Texture spriteSheetBackup;
    public bool drag;
    /// <summary>
    /// Set by InterruptBackButton. It takes up exactly one back press, so the open window is sent
    /// Back() but is not killed.
    /// </summary>
    public bool backButtonInterrupt;
    /// <summary>
    /// Pixel size of one grid cell; file positions are stored in cells. For example, position (2,
    /// 1) becomes pixel (104, 56) through TilesToPixels.
    /// </summary>
    int TILE_WIDTH = 48;
    public bool showWeather = true;

    #region WINDOW VIEWER

    [System.Serializable] public class Widget {
        public Vector2 position;
        public Vector2 size;
        public GameObject listener;
        public string callback;
        [HideInInspector] public DesktopDotExe M;
        [HideInInspector] public MiniRenderer R;
        Vector2 offset;

        /// <summary>
        /// Position and size are in 8-pixel units, which is why the mouse is divided by 8 here.
        /// Returns true while this widget is the held one. Index 0, where it is put on release, is
        /// drawn last by the reverse loop in Draw.
        /// </summary>
        public bool Draw(DesktopDotExe M, MiniRenderer R) {
            this.M = M;
            this.R = R;
            bool heldByPlayer = false;
            if(M.heldWidget == this) {
                position = (M.mouse / 8) - offset;
                heldByPlayer = true;

                if(M.mouseButtonUp) {
                    M.widgets.Insert(0, this);
                    M.heldWidget = null;
                }
            }

            // The frame is drawn one unit outside the widget's area, around the stretched fill
            // sprite.
            M.drawBox(position.x - 1, position.y - 1, size.x + 1, size.y + 1, true);
            R.spr(8, 8, position.x * 8, position.y * 8, 8, 8, false, size.x * 8, size.y * 8);
            // The method named by callback on listener draws the content; for example,
            // DrawWeatherWidget receives this widget.
            listener.SendMessage(callback, this);
            return heldByPlayer;
        }
    }
    
    /// <summary>
    /// The single open window, measured in 8-pixel units. It slides up from below, draws a title
    /// bar and a close button, then shows either its text or hands the frame to a listener object.
    /// </summary>
    public class WindowView {
        public Vector2 targetPosition;
        public Vector2 position;
        public Vector2 size;
        string text;
        string name;
        public DesktopDotExe M;
        public MiniRenderer R;
        public bool kill;
        AudioClip sound;
        //for programs, remove text and use object instead
        bool isProgram;
        GameObject listener;

        public bool isOpen;

        public WindowView(DesktopDotExe M, File info) {
            this.M = M;
            R = M.R;

            // Data such as "listener_Mail" becomes a program window bound to the child object
            // named "Mail" under the desktop. Text is still set to data but is shown only for
            // non-program windows.
            if(info.data.Contains("listener_")) {
                isProgram = true;
                listener = M.transform.Find(info.data.Replace("listener_", "")).gameObject;
            }
            text = info.data;
            name = info.name;
            // A 34 by 27 unit window (272 by 216 pixels) centred on x = 20, so its target x is 3.
            // It starts at y 32, below its target, so it slides up.
            size = new Vector2(34, 27);
            targetPosition = new Vector2(20 - size.x / 2, 2);
            position = new Vector2(0, 32);
            sound = info.openSound;
        }

        public void Draw(out bool killWindow) {
            // Unscaled time keeps the slide moving while the game is paused. isOpen turns true
            // once the window is within 4 units of its target.
            position = Vector2.Lerp(position, targetPosition, Time.unscaledDeltaTime * 8);
            isOpen = Vector2.Distance(position, targetPosition) < 4;

            R.spr(8, 8, position.x * 8, position.y * 8, 8, 8, false, size.x * 8, size.y * 8);
            M.drawBox(position.x, position.y, size.x, size.y, true);
            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
            R.fput(LocalizationDictionary.Translate(name), position.x * 8 + 8, position.y * 8, 0, 13, 0, -1);
            M.put("x", position.x + size.x - 1, position.y);
            // The close button is the top-right cell. The cursor icon changes on hover and again
            // while pressed, and releasing the button starts the close slide.
            if(M.MouseOver(position.x + size.x - 1, position.y)) {
                M.mouseIcon = 144;
                if(M.mouseButtonUp) {
                    Kill();
                }
                if(M.mouseButton) {
                    M.mouseIcon = 160;
                }
            }
            if(isProgram) {
                // Program windows get "FrameUpdate" with this window every frame and draw their
                // own content; text windows draw their text.
                listener.SendMessage("FrameUpdate", this);
            }
            else {
                DisplayText();
            }
            killWindow = false;

            // Closing is reported only after Kill has moved the target to y 40 and the window has
            // slid past y 32, so it stays visible while it leaves.
            if(kill && position.y > 32) {
                killWindow = true;
            }
        }

        public void Kill() {
            targetPosition = new Vector2(20 - size.x / 2, 40);
            kill = true;
        }

        /// <summary>
        /// Forwards the back press to the listener. DontRequireReceiver avoids an error when the
        /// listener has no BackButtonPressed method.
        /// </summary>
        public void Back() {
            // Text windows have no listener.
            if(isProgram)
                listener.SendMessage("BackButtonPressed", SendMessageOptions.DontRequireReceiver);
        }

        public void PlaySound() {
            PlaySound(sound);
        }

        public void PlaySound(AudioClip clip) {
            // Goes through SendMessage to the desktop object, where DesktopDotExe.PlaySound plays
            // the clip once.
            M.SendMessage("PlaySound", clip, SendMessageOptions.DontRequireReceiver);
        }

        public void DisplayText() {
            // Text is inset 2 units from each side and starts 2 rows below the window's top, under
            // the title row, wrapping at the inner width in pixels.
            Vector2 textPosition = position + new Vector2(2, 1);
            float textWidth = size.x - 4;

            R.fput(LocalizationDictionary.Translate(text), textPosition.x * 8, (textPosition.y + 1) * 8, textWidth * 8, 13, 16);
        }

        /// <summary>
        /// Greedy word wrap by character count, limited to size.x - 4 (30) characters. With a limit
        /// of 5, "aa bb cc" gives "\naa bb\ncc". The output always starts with a newline, and a
        /// word longer than the limit keeps its own line unsplit.
        /// </summary>
        public string FormatLine(string input) {
            float textWidth = size.x - 4;

            string[] split = input.Split(" ");
            string currentLine = split[0];
            string output = "";
            for(int i = 1; i < split.Length; i++) {
                if(currentLine.Length + 1 + split[i].Length <= textWidth) {
                    currentLine = currentLine + " " + split[i];
                }
                else {
                    output = output + "\n" + currentLine;
                    currentLine = split[i];
                }
            }

            return output + "\n" + currentLine;
        }
    }
    #endregion

    #region FILES

    /// <summary>
    /// One desktop icon. Its position is in grid cells, and Draw clamps it into the visible grid
    /// each frame.
    /// </summary>
    [System.Serializable] public class File {
        [HideInInspector] public MiniRenderer R;
        [HideInInspector] public DesktopDotExe M;
        public string name;
        public FileType type;
        public bool visible = true;
        public bool notification;
        [TextArea(2, 10)]
        public string data;
        public int icon;
        public int iconHover;
        public Vector2 position;
        /// <summary>
        /// Double-click window in seconds, counted down each frame in Draw.
        /// </summary>
        float dclickTimer;
        bool selected;
        public bool cantFolder;
        public AudioClip openSound;
        Vector2 shake;
        float shakeTimer;

        public File(MiniRenderer R, DesktopDotExe M) {
            this.R = R;
            this.M = M;
        }

        bool clickedOn;

        public bool Draw() {
            dclickTimer = Mathf.Max(0f, dclickTimer - Time.unscaledDeltaTime);

            // With dragging turned off the timer is held at 1, so in DoClick a single release
            // opens the file.
            if(!M.drag) {
                dclickTimer = 1;
            }

            // Every 0.1 s the shake offset points in a new random direction at half its size, and
            // it stops once below 0.1. Shake() starts it at 2, giving 1, 0.5, 0.25, 0.125, 0.0625
            // and then zero: about half a second of jitter in pixels.
            if(shakeTimer <= 0f) {
                shakeTimer = 0.1f;
                if(shake.magnitude < 0.1f) {
                    shake = Vector2.zero;
                }
                else {
                    shake = UnityEngine.Random.insideUnitCircle.normalized * Mathf.Lerp(shake.magnitude, 0f, 0.5f);
                }
            }
            shakeTimer -= Time.unscaledDeltaTime;

            Vector2 drawPos = M.TilesToPixels(position) + shake;
            
            string _name = name;
            int _icon = icon;
            
            // Hovering lifts the icon 2 pixels and shows iconHover. A press anywhere else clears
            // the selection highlight.
            if(M.MouseOver((int)drawPos.x + 2, (int)drawPos.y + 2, M.TILE_WIDTH - 2, M.TILE_WIDTH - 2)) {
                drawPos.y -= 2;
                _icon = iconHover;
            }
            else {
                if(M.mouseButtonDown) {
                    selected = false;
                }
            }

            if(selected) {
                R.spr(192, 32, 
                    drawPos.x + M.TILE_WIDTH / 2 - 16, 
                    drawPos.y + M.TILE_WIDTH / 2 - 16, 32, 32
                );
            }

            // Icon sprites are 16-pixel cells in row 176, picked by index, and centred in the
            // 48-pixel tile.
            R.spr(16 * _icon, 176, drawPos.x + M.TILE_WIDTH / 2 - 8, drawPos.y + M.TILE_WIDTH / 2 - 8);
            // Labels read name plus extension, for example "notes" over ".txt". Folders show no
            // extension.
            string typeTag = "." + type.ToString();
            if(type == FileType.folder) {
                typeTag = "";
            }
            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
            R.fput(LocalizationDictionary.Translate(_name) + "\n" + typeTag, drawPos.x + M.TILE_WIDTH / 2, drawPos.y + M.TILE_WIDTH * 0.75f, 
                128, 12, 0, -1
            );

            if(notification) {
                R.spr(0, 128, drawPos.x + M.TILE_WIDTH / 2 + 4, drawPos.y + M.TILE_WIDTH / 2 - 12, 9, 9);
            }

            // The clamp comes after drawing, so a position pushed off the grid by dragging or
            // collision is corrected for the next frame.
            position.x = Mathf.Clamp(position.x, 0, (R.width - 16) / M.TILE_WIDTH - 1);
            position.y = Mathf.Clamp(position.y, 0, (R.height - 16) / M.TILE_WIDTH - 1);

            // The desktop uses this result to find this frame's hovered icon, which is the drop
            // target for a dragged file.
            return M.MouseOver((int)drawPos.x + 2, (int)drawPos.y + 2, M.TILE_WIDTH - 2, M.TILE_WIDTH - 2);
        }

        /// <summary>
        /// Soft separation: pairs less than one cell apart are pushed along their difference, and
        /// pairs almost on top of each other first get a random nudge so the difference is not
        /// zero. At 60 fps a gap of 0.5 moves each file about 0.033 cells per frame.
        /// </summary>
        public void DoCollision(List<File> files) {
            for(int i = 0; i < files.Count; i++) {
                File instance = files[i];
                if(instance == this) continue;
                Vector2 difference = instance.position - position;
                if(difference.magnitude < 0.05f) {
                    instance.position += UnityEngine.Random.insideUnitCircle * 0.2f;
                }
                if(difference.magnitude < 1f) {
                    position -= difference * Time.unscaledDeltaTime * 4f;
                    instance.position += difference * Time.unscaledDeltaTime * 4f;
                }
            }
        }

        /// <summary>
        /// A press on the icon sets clickedOn. If the mouse then leaves the icon while still held,
        /// the file takes itself out of files and is handed back as the held file. Draw loops
        /// downward, so removing the current entry skips none of the rest.
        /// </summary>
        public void DoDrag(List<File> files, out File heldFile) {
            Vector2 drawPos = M.TilesToPixels(position);
            heldFile = null;

            if(M.mouseButtonUp) {
                clickedOn = false;
            }

            if(M.MouseOver((int)drawPos.x + 2, (int)drawPos.y + 2, M.TILE_WIDTH - 2, M.TILE_WIDTH - 2)) {
                if(M.mouseButtonDown) {
                    clickedOn = true;
                }
            }
            else {
                if(M.mouseButton && clickedOn) {
                    clickedOn = false;
                    files.Remove(this);
                    heldFile = this;
                }
            }
        }

        /// <summary>
        /// The first release over the icon starts a 0.5 s window, and a second release inside it
        /// runs Execute and returns true. Releases 0.3 s apart open the file; releases 0.6 s apart
        /// only restart the window.
        /// </summary>
        public bool DoClick(out WindowView view) {
            Vector2 pixelPosition = M.TilesToPixels(position);
            view = null;

            if(M.MouseOver((int)pixelPosition.x + 2, (int)pixelPosition.y + 2, M.TILE_WIDTH - 2, M.TILE_WIDTH - 2)) {
                M.mouseIcon = 144;
                if(M.mouseButtonUp) {
                    if(dclickTimer > 0f) {
                        Execute(out view);
                        clickedOn = false;
                        dclickTimer = 0;
                        return true;
                    }
                    else {
                        dclickTimer = 0.5f;
                    }
                }
                if(M.mouseButtonDown) {
                    selected = true;
                }
                if(M.mouseButton) {
                    M.mouseIcon = 160;
                }
            }

            return false;
        }

        /// <summary>
        /// Acts by type. An exe either opens a program window or has its data parsed as an integer
        /// and passed to screenSystem as a menu to open. Every branch then plays openSound and
        /// shakes the icon.
        /// </summary>
        public void Execute(out WindowView view) {
            view = null;
            notification = false;
            if(type == FileType.exe) {
                if(data.Contains("listener_")) {
                    view = new WindowView(M, this);
                }
                else {
                    M.screenSystem.SetMenu(int.Parse(data));
                    M.screenSystem.OpenMenu();
                }
            }
            else if(type == FileType.env) {
                // An env file turns itself into a text file with a notification, and no window
                // opens this time; opening it again shows its text.
                icon = 2;
                iconHover = 9;
                type = FileType.txt;
                cantFolder = false;
                notification = true;
            }
            else if(type == FileType.txt) {
                view = new WindowView(M, this);
            }
            else if(type == FileType.folder) {
                //open a sub folder
                Folder f = (Folder)this;
                // Each open moves the folder's last file onto the desktop 1.2 cells above the
                // folder, so repeated opens empty it last-in-first-out. An empty folder only plays
                // its sound and shakes.
                if(f.files.Count > 0) {
                    File file = f.files[f.files.Count - 1];
                    M.files.Add(file);
                    f.files.Remove(file);
                    file.position = new Vector2(position.x, position.y - 1.2f);
                }
            }
            M.source.PlayOneShot(openSound);
            Shake();
        }

        public void Shake() {
            shake = new Vector2(0, 2);
        }
    }

    /// <summary>
    /// Copies a serialized File's display fields and starts empty. cantFolder keeps folders from
    /// being dropped into other folders.
    /// </summary>
    [System.Serializable] public class Folder : File {
        public List<File> files;

        public Folder(File file): base(file.R, file.M) {
            name = file.name;
            icon = file.icon;
            iconHover = file.iconHover;
            position = file.position;
            openSound = file.openSound;
            cantFolder = true;
            files = new List<File>();
            type = FileType.folder;
        }
    }

    public enum FileType {
        txt,
        exe,
        env,
        folder,
    }
    #endregion
    /// <summary>
    /// The serialized list holds plain File objects, so folder entries are replaced with Folder
    /// instances here, before Execute or a drop casts them. The inspector's trash contents are
    /// copied first and then given to whichever object trash ends up being.
    /// </summary>
    public void Awake() {
        for(int i = 0; i < files.Count; i++) {
            if(files[i].type == FileType.folder) {
                files[i] = new Folder(files[i]);
            }
        }
        File[] trashFiles = trash.files.ToArray();
        if(files[0].type == FileType.folder) {
            trash = (Folder) files[0];
        }

        trash.files = trashFiles.ToList();
    }

    /// <summary>
    /// Gives desktop and trash files their renderer and desktop references. At this point only
    /// trash can hold files, because every other Folder starts empty.
    /// </summary>
    public override void Setup() {
        for(int i = 0; i < files.Count; i++) {
            files[i].R = R;
            files[i].M = this;
        }

        for(int i = 0; i < trash.files.Count; i++) {
            trash.files[i].R = R;
            trash.files[i].M = this;
        }

        if(!Application.isEditor) {
            // Draw later sets trash.visible from the desktop cheat every frame.
            trash.visible = false;
        }

        weather = FindFirstObjectByType<sWeatherSystem>();
        dayNightCycle = FindFirstObjectByType<sDayNightCycle>();
        controls = GetComponentInChildren<sControlsDisplay>();
        spriteSheetBackup = spriteSheet;
        windowViewer = null;
        source = GetComponent<AudioSource>();
        // Needs source already set, since the navigator plays its hover sound through it.
        nav = new GamepadNavigation(this, source, select);
    }

    #region FUNCTIONS
    WindowView windowViewer;
    public bool tutorial;
    public GamepadNavigation nav;

    /// <summary>
    /// Drops any open window and the gamepad targets left from before.
    /// </summary>
    public override void Resume() {
        windowViewer = null;
        nav.Clear();
    }
    public override void Draw() {
        trash.visible = sCheatManager.HasCheat(CheatID.desktop);
        if(mouseButtonDown) {
            source.PlayOneShot(select);
        }

        nav.DoInput();
        // With a window open, the window first gets Back(), then is closed unless an interrupt was
        // requested; that request is used up. With no window, the press toggles pause, except in
        // the tutorial, where it plays the error sound.
        if(backButtonDown) {
            if(windowViewer != null) {
                windowViewer.Back();
                if(backButtonInterrupt) {
                    backButtonInterrupt = false;
                }
                else {
                    windowViewer.Kill();
                }
            }
            else if(!tutorial) {
                PauseSystem.pauseSystem.TogglePaused();
            }
            else {
                source.PlayOneShot(error);
            }
        }

        // Reset every frame; the hover and drag code below sets it again.
        mouseIcon = 112;

        bool heldWidgetByPlayer = false;
        // R.lset(2) is in effect while widgets draw and is set back to 0 afterwards.
        if(windowViewer == null && heldFile == null) {
            R.lset(2);
            //Widgets go here
            for(int j = widgets.Count - 1; j >= 0; j--) {
                heldWidgetByPlayer |= widgets[j].Draw(this, R);
            }
            if(heldWidget != null) {
                heldWidget.Draw(this, R);
            }
            R.lset(0);
        }

        File hoveredFile = null;
        // Going downward, hoveredFile ends up as the lowest-index visible icon under the mouse.
        for(int i = files.Count - 1; i >= 0; i--) {
            if(files[i].visible) {
                if(files[i].Draw()) {
                    hoveredFile = files[i];
                }

                if(tutorial) {
                    if(files[i].name == "jobs") {
                        // Uses the cell position times the width without the 8-pixel margin; the
                        // arrow is offset by (24, 14) from there.
                        float drawX = files[i].position.x * TILE_WIDTH;
                        float drawY = files[i].position.y * TILE_WIDTH;
                        DrawArrow(drawX + 24, drawY + 14);
                    }
                }

                // Icons respond only when nothing is dragged, no window is open and no widget is
                // held.
                if(heldFile == null && windowViewer == null && !heldWidgetByPlayer) {
                    files[i].DoCollision(files);
                    if(files[i].DoClick(out WindowView view)) {
                        //if a program
                        if(view != null) {
                            windowViewer = view;
                        }
                        // After a successful open the loop stops, so lower-index icons are neither
                        // drawn nor handled this frame.
                        break;
                    }
                    else {
                        if(drag) {
                            files[i].DoDrag(files, out File grabbedFile);
                            if(grabbedFile != null) {
                                heldFile = grabbedFile;
                            }
                        }
                    }
                }
            }
        }

        if(heldFile != null && windowViewer == null) {
            mouseIcon = 160;
            heldFile.Draw();
            // Eases the file so its cell is centred under the cursor. For example, mouse (200,
            // 120) gives target (176, 96), which is cell (3.5, 1.83).
            Vector2 targetPosition = mouse - new Vector2(TILE_WIDTH / 2, TILE_WIDTH / 2);
            heldFile.position = Vector2.Lerp(heldFile.position, PixelsToTiles(targetPosition), Time.unscaledDeltaTime * 16);
            // A release over a folder files the dragged item inside it. A folder itself, or any
            // file marked cantFolder, is put back at the end of files instead.
            if(mouseButtonUp) {
                // hoveredFile comes from this frame's icons; the held file is out of the list, so it
                // never targets itself. The return skips the window and gamepad steps for this
                // frame.
                if(!heldFile.cantFolder && hoveredFile != null && hoveredFile.type == FileType.folder) {
                    Folder folderFile = (Folder)hoveredFile;
                    folderFile.files.Add(heldFile);
                    hoveredFile.Shake();
                    source.PlayOneShot(hoveredFile.openSound);
                    heldFile = null;
                    return;
                }
                files.Add(heldFile);
                heldFile = null;
            }
        }

        if(windowViewer != null) {
            // The desktop's targets are cleared, so only the hover tests the window makes while
            // drawing, such as its close button, become gamepad targets.
            nav.Clear();
            windowViewer.Draw(out bool killWindow);
            if(killWindow) {
                KillWindow();
            }
        }

        // Shows a click prompt at bottom centre when the cursor is over something clickable and
        // the joystick is in control.
        if(mouseIcon == 144 || mouseIcon == 128) {
            if(screenSystem.joyStickControlling) {
                controls.DrawControl(R, 0, "click", R.width / 2, R.height - 24);
            }
        }

        // Runs last, after every hover test of this frame has registered its rectangle.
        nav.DoZones();
    }
    public void DrawArrow(float x, float y) {
        // Cycles through 10 frames, each 16 pixels wide, at 8 per second. At 1.55 s the frame is
        // 12 % 10 = 2, at sprite x 32.
        int anim = (int) (Time.unscaledTime * 8) % 10 * 16;
        R.spr(anim, 192, x, y, 16, 16);
    }
    

    public void Preview(string file, float duration) {
        StartCoroutine(DoPreview(file, duration));
    }

    /// <summary>
    /// Finds the last file with the given name and ends at once if none matches. Waits use real
    /// time, so they still run while the game is paused. After the duration it unpauses the game if
    /// it is paused.
    /// </summary>
    IEnumerator DoPreview(string fileName, float duration) {
        int fileIndex = -1;
        for(int i = 0; i < files.Count; i++) {
            if(files[i].name == fileName) {
                fileIndex = i;
            }
        }

        if(fileIndex < 0) {
            yield break;
        }
        
        // Switches the screen system to menu 1 and opens it before the file runs.
        screenSystem.SetMenu(1);
        screenSystem.OpenMenu();
        windowViewer = null;
        yield return new WaitForSecondsRealtime(0.5f);
        files[fileIndex].Execute(out WindowView view);
        if(view != null) {
            windowViewer = view;
        }
        yield return new WaitForSecondsRealtime(duration);

        if(PauseSystem.paused) {
            PauseSystem.pauseSystem.TogglePaused();
        }
    }

    /// <summary>
    /// Searches only top-level desktop files, with the last match winning. The window is cleared
    /// first, so a type that opens no window leaves none open.
    /// </summary>
    public void OpenFile(string fileName) {
        int fileIndex = -1;
        for(int i = 0; i < files.Count; i++) {
            if(files[i].name == fileName) {
                fileIndex = i;
            }
        }

        if(fileIndex < 0) {
            return;
        }
        
        windowViewer = null;
        files[fileIndex].Execute(out WindowView view);
        if(view != null) {
            windowViewer = view;
        }
    }

    public void SetNotification(string fileName) {
        int fileIndex = -1;
        for(int i = 0; i < files.Count; i++) {
            if(files[i].name == fileName) {
                fileIndex = i;
            }
        }

        if(fileIndex < 0) {
            return;
        }
        
        files[fileIndex].notification = true;
    }

    /// <summary>
    /// Edges are excluded. Each call also adds the rectangle as a gamepad target, so an icon tested
    /// by Draw, DoClick and DoDrag is added several times in one frame.
    /// </summary>
    public bool MouseOver(int x, int y, int w, int h) {
        bool xover = mouse.x > x && mouse.x < x + w;
        bool yover = mouse.y > y && mouse.y < y + h;
        nav.Add(x, y, w, h);
        return xover && yover;
    }

    Vector2 TilesToPixels(Vector2 input) {
        // Adds an 8-pixel screen margin; PixelsToTiles removes it before dividing.
        return input * TILE_WIDTH + new Vector2(8, 8);
    }

    public Vector2 PixelsToTiles(Vector2 input) {
        input = (input - new Vector2(8, 8)) / TILE_WIDTH;
        return input;
    }
    void DrawWeatherWidget(Widget view) {
        // Switches to the alternate sheet only for this drawing. The widget position is in 8-pixel
        // units, rounded to whole pixels and offset by (-8, -16).
        R.spriteSheet = altSpriteSheet;
        DrawWeather(Mathf.Round(view.position.x * 8) - 8, Mathf.Round(view.position.y * 8) - 16);
        R.spriteSheet = spriteSheetBackup;
    }
    void DrawWeather(float x, float y) {
        // Capping below 1 keeps the index between 0 and 3, so the sprite x is 32, 64, 96 or 128;
        // an intensity of 0.6 picks 96.
        float intensity = Mathf.Min(weather.intensity, 0.999f);
        int spr = 32 + (int)(intensity * 4) * 32;
        R.spr(spr, 0, 12 + x, 15 + y, 32, 32);
        // The sign is dropped, the value is padded to two digits, and a minus is always added in
        // front: -3.4 shows as "-03°".
        string temperature = Mathf.Abs(Mathf.Round(dayNightCycle.Temperature())).ToString();
        if(temperature.Length < 2) {
            temperature = "0" + temperature;
        }
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
        R.fput("-" + temperature + "°", 28 + x, 48 + y, 0, 13, 0, -1);
        R.fput(GetTime(), 28 + x, 60 + y, 0, 10, 0, -1);
    }
    string GetTime() {
        // The day position from 0 to 1 becomes hours. At 0.75 it is 18 h, which gives "06:00" and
        // "pm". Hour 0 or 12 shows as "12", and am or pm depends only on whether the position is
        // below 0.5.
        float current01Time = dayNightCycle.time;
        float currentTime = current01Time * 24;
        float frac = (currentTime - (int)currentTime) * 60;
        string amPMTime = ((int)(currentTime % 12)).ToString();
        if(amPMTime.Length < 2) {
            amPMTime = "0" + amPMTime;
        }
        if(amPMTime == "00") {
            amPMTime = "12";
        }
        string fractionTime = ((int) frac).ToString();
        if(fractionTime.Length < 2) {
            fractionTime = "0" + fractionTime;
        }
        return amPMTime + ":" + fractionTime + "\n" + (current01Time < 0.5f ? "am" : "pm");
    }

    public void PlaySound(AudioClip sound) {
        source.PlayOneShot(sound);
    }

    public void KillWindow() {
        // Removes the window at once, with no slide-out.
        windowViewer = null;
    }

    public void InterruptBackButton() {
        backButtonInterrupt = true;
    }

    /// <summary>
    /// A coroutine that the caller must start. After a real-time delay it runs Execute again and
    /// shows any window that opens.
    /// </summary>
    public IEnumerator ExecuteAgain(File file, float delay) {
        yield return new WaitForSecondsRealtime(delay);
        file.Execute(out WindowView view);
        if(view != null) {
            windowViewer = view;
        }
    }
    #endregion
}

/// <summary>
/// Turns directional input into cursor jumps between the rectangles registered during the current
/// frame. Call order per frame: DoInput, then the Add calls, then DoZones.
/// </summary>
public class GamepadNavigation {
    ScreenProgram program;
    /// <summary>
    /// Filled through Add during the frame and emptied by DoZones, Clear or Resume, so it only
    /// holds the current frame's targets.
    /// </summary>
    public List<Rect> zones;
    public Vector2 menuInput;
    public Vector2 oldMenuInput;
    public bool menuInputChanged;
    List<Rect> hoveredZones;
    List<Rect> zonesInBounds;
    public bool leftPressed;
    public bool rightPressed;
    public AudioSource source;
    public AudioClip hoverSound;
    Rect lastHovered;

    public GamepadNavigation(ScreenProgram program, AudioSource source, AudioClip hoverSound) {
        this.program = program;
        this.source = source;
        this.hoverSound = hoverSound;
        zones = new List<Rect>();
        hoveredZones = new List<Rect>();
        zonesInBounds = new List<Rect>();
    }

    /// <summary>
    /// Reads the first player's directional input. A move counts only on the frame the value
    /// changes, so holding a direction moves once. The left and right flags are true only on that
    /// frame.
    /// </summary>
    public void DoInput() {
        menuInput = sInputManager.players[0].radioInput;
        leftPressed = false;
        rightPressed = false;
        if(menuInput != oldMenuInput) {
            oldMenuInput = menuInput;
            menuInputChanged = true;
            if(menuInput.x < 0) {
                leftPressed = true;
            }
            if(menuInput.x > 0) {
                rightPressed = true;
            }
        }
    }
    public void DoZones() {
        // The hover sound plays when the first rectangle under the cursor is centred more than 8
        // pixels from last frame's, so repeated registrations of one icon do not play it again.
        // With nothing hovered, lastHovered becomes an empty rectangle.
        if(GetFirstZone(out Rect mouseOverZone) && Vector2.Distance(lastHovered.center, mouseOverZone.center) > 8f) {
            lastHovered = mouseOverZone;
            source.PlayOneShot(hoverSound);
            source.pitch = 1f;
        }
        else {
            lastHovered = mouseOverZone;
        }

        // Without new input the targets are dropped. If input changed but nothing was registered,
        // the flag stays set, so the move is handled on a later frame that has targets.
        if(!menuInputChanged) {
            zones.Clear();
            return;
        }
        if(zones.Count == 0) {
            return;
        }
        hoveredZones.Clear();
        zonesInBounds.Clear();

        // If the cursor is over no target, any input jumps to the first registered one; otherwise
        // it moves toward the input direction.
        if(!GetZones()) {
            if(menuInput.magnitude > 0) {
                GoToZone(zones[0]);
            }
        }
        else {
            GoToZone(GetZone(menuInput));
        }

        zones.Clear();
        menuInputChanged = false;
    }

    public void Add(float x, float y, float w, float h) {
        zones.Add(new Rect(x, y, w, h));
    }
    public void Cancel() {
        zones.RemoveAt(zones.Count - 1);
    }

    /// <summary>
    /// Searches a strip from the hovered rectangle to the screen edge, with 2-pixel margins.
    /// Positive y searches toward smaller y, and the vertical checks come last, so they win for
    /// diagonal input. For a hovered (100, 50, 40, 40), right searches from x 142 over y 48 to 92.
    /// </summary>
    public Rect GetZone(Vector2 input) {
        Rect hovered = hoveredZones[0];
        Rect bound = new Rect(0, 0, 0, 0);
        if(input.x < 0) {
            bound = new Rect(0, hovered.y - 2, hovered.x - 2, hovered.height + 4);
        }

        if(input.x > 0) {
            float end = hovered.x + hovered.width + 2;
            bound = new Rect(end, hovered.y - 2, program.R.width - end, hovered.height + 4);
        }

        if(input.y > 0) {
            bound = new Rect(hovered.x - 2, 0, hovered.width + 4, hovered.y - 2);
        }

        if(input.y < 0) {
            float end = hovered.y + hovered.height + 2;
            bound = new Rect(hovered.x - 2, end, hovered.width + 4, program.R.height - end);
        }

        Rect originalHovered = new Rect(hovered.position, hovered.size);

        GetZonesInBounds(bound);

        // Vertical moves wrap around: the hovered rectangle is treated as sitting just past the
        // opposite edge, and the full-height column is searched, so the nearest target is the one
        // at that edge. Horizontal moves do not wrap.
        if(zonesInBounds.Count == 0) {
            if(input.y < 0) {
                hovered.y = -hovered.height - 2;
                bound = new Rect(hovered.x - 2, 0, hovered.width + 4, program.R.height - 2);
            }
            if(input.y > 0) {
                hovered.y = program.R.height + 2;
                bound = new Rect(hovered.x - 2, 0, hovered.width + 4, program.R.height - 2);
            }
            
            GetZonesInBounds(bound);
        }

        Rect closest = FindClosest(hovered, zonesInBounds, out bool found);

        // The copy is needed because the wrap step may have moved hovered. If nothing is found,
        // the cursor stays on the original rectangle.
        return found? closest : originalHovered;
    }

    /// <summary>
    /// Steps through zones by delta with wraparound, skipping hovered rectangles, for at most
    /// zones.Count steps. The double modulo handles negative deltas: index 0, delta -1, count 5
    /// gives 4.
    /// </summary>
    public Rect NextZone(int delta) {
        Rect hovered = hoveredZones[0];
        int index = zones.IndexOf(hovered);
        int count = zones.Count;
        while(hoveredZones.Contains(zones[index])) {
            index = ((index + delta) % zones.Count + zones.Count) % zones.Count;
            count--;
            if( count == 0) {
                break;
            }
        }
        return zones[index];
    }

    /// <summary>
    /// Compares centre distances; on a tie the earlier rectangle is kept.
    /// </summary>
    public Rect FindClosest(Rect r, List<Rect> rects, out bool found) {
        Rect closest = new Rect(0, 0, 0, 0);
        found = false;

        for(int i = 0; i < rects.Count; i++) {
            if(!found) {
                found = true;
                closest = rects[i];
            }
            else {
                float distA = Vector2.Distance(r.center, rects[i].center);
                float distB = Vector2.Distance(r.center, closest.center);
                if(distA < distB) {
                    closest = rects[i];
                }
            }
        }
        
        return closest;
    }

    /// <summary>
    /// Adds to zonesInBounds without clearing it; DoZones clears it, and GetZone only searches
    /// again when the first search found nothing. Rectangles under the cursor are left out.
    /// </summary>
    public bool GetZonesInBounds(Rect bounds) {
        for(int i = 0; i < zones.Count; i++) {
            if(zones[i].Overlaps(bounds) && !hoveredZones.Contains(zones[i])) {
                zonesInBounds.Add(zones[i]);
            }
        }

        return zonesInBounds.Count > 0;
    }

    /// <summary>
    /// May add the same rectangle more than once; GetZone moves from the first one added.
    /// </summary>
    public bool GetZones() {
        for(int i = 0; i < zones.Count; i++) {
            if(MouseOver(zones[i])) {
                hoveredZones.Add(zones[i]);
            }
        }

        return hoveredZones.Count > 0;
    }

    public bool GetFirstZone(out Rect zone) {
        for(int i = 0; i < zones.Count; i++) {
            if(MouseOver(zones[i])) {
                zone = zones[i];
                return true;
            }
        }
        zone = new Rect();
        return false;
    }

    public void GoToZone(Rect r) {
        // Places the cursor 8 pixels inside the right edge, halfway down. Rect (104, 56, 46, 46)
        // gives (142, 79).
        ScreenSystem.mouse = new Vector2(r.x + r.width - 8, r.y + r.height / 2);
    }
    
    public bool MouseOver(Rect r) {
        // Rect.Contains includes the lower edges and excludes the upper ones, unlike
        // DesktopDotExe.MouseOver, which excludes both.
        return r.Contains(program.mouse);
    }

    public void Clear() {
        zones.Clear();
    }

    public void DrawRect(Rect r) {
        program.R.spr(128, 32, r.x, r.y, 9, 9, false, r.width, r.height);
    }
}
