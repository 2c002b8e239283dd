/*
 * Runs the title screen on the screen system. Setup starts a boot sequence with an optional
 * press-any-key wait, a blinking cursor, scrolling text and timed status lines, then a logo
 * reveal; Draw then routes by phase to the title (0), save-file selection (1) or the
 * resume/new-game screen (2). Buttons are immediate-mode: each frame they are drawn, hit-tested
 * against the mouse, registered as gamepad zones through MouseOver, and on mouse release they
 * invoke a method of this class by name. A background coroutine pauses the game again whenever it
 * is unpaused, so every wait here uses real time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IntroDotExe : ScreenProgram
{
    /// <summary>
    /// DrawTitle prints this line by line during boot. The exact value "startup complete" is the
    /// sentinel that switches DrawTitle from status text to logo and menu.
    /// </summary>
    string status = "initializing...";

    public GameObject menuCamera,cameraBlocker;
    bool introDone;
    /// <summary>
    /// 0 is the title, 1 is file select and 2 is the start/resume screen. ToNextScreen wraps modulo
    /// 3 and GoBack clamps at 0.
    /// </summary>
    int phase = 0;
    [TextArea(2,6)]public string newGameText;
    [TextArea(2,6)]public string introNonsenseText;
    [Space]public int introSceneIndex = 4,deliverySceneIndex = 1,racingSceneIndex = 2;
    [Space]public AudioClip startupSound,select;
    Vector2 menuInput = Vector3.zero, oldMenuInput = Vector2.zero;

    bool drawTitle;
    string logoAlt =
        "                                       \r\n"+
        "   ___  ____  _______  __   _________  \r\n"+
        "  / _ \\/ __ `/ ___/ / / /  / ___/ __ \\ \r\n"+
        "/  __/ /_/ (__  ) /_/ /  / /__/ /_/ / \r\n"+
        "\\___/\\__/_/____/\\__. /   \\___/\\____(_)\r\n"+
        "                /____/                 ";

    string logo =
        "                              \r\n"+
        "  ___ __ _ ____  _   __ ___   \r\n"+
        " / -_) _` (_-< || | / _/ _ \\_ \r\n"+
        " \\___\\__,_/__/\\_, | \\__\\___(_)\r\n"+
        "              |__/            ";

    bool useTextLogo = true;

    AudioSource source;

    /// <summary>
    /// When false, IntroSequence first waits until a key is held and at least 2 seconds have
    /// passed.
    /// </summary>
    public bool skipButtonPress = true;

    public TrainPass train;
    public Transform trainDestination;


    public GameObject[] saveFiles;

    GameObject selectedSaveFile;

    /// <summary>
    /// This is a sprite-sheet y shift for the alternate logo rows. The value 176 also serves as the
    /// flag, checked in Setup and LogoSequence, that the alternate title was rolled.
    /// </summary>
    int titleLogoOffset = 0;
    bool deleteConfirmation;
    bool startingRallyMode;

    GamepadNavigation nav;

    /// <summary>
    /// Destroys any save system and InterSceneData left from an earlier scene, so the title starts
    /// with no save loaded.
    /// </summary>
    void Awake()
    {
        if(sSaveSystem.instance)
            Destroy(sSaveSystem.instance.gameObject);
        if(InterSceneData.instance)
            Destroy(InterSceneData.instance.gameObject);
    }

    public override void Setup()
    {
        // Selects program index 1, the same index StayPaused switches back to.
        screenSystem.Resume(1);
        // With the delay flag, StayPaused waits one real second before it starts re-pausing.
        StartCoroutine(StayPaused(true));
        cameraBlocker.SetActive(true);

        source = GetComponent<AudioSource>();

        bool endedAgain = PlayerPrefs.GetInt("player_finished_game_again",0) == 1;
        int alertChance = 1;
        if(endedAgain)
        {
            alertChance = 3;
        }
        // Random.Range(0,10) yields 0 to 9, so the odds are 1 in 10, or 3 in 10 once the game has
        // been finished again.
        if(Random.Range(0,10) < alertChance)//N in 10 chance
        {
            titleLogoOffset = 176;
            title = "easyco.exe";
        }

        nav = new GamepadNavigation(this,source,select);

        // The ASCII logo is used only when both conditions hold. Otherwise the sprite logo is
        // drawn, shifted by the offset if the roll hit.
        useTextLogo = endedAgain && titleLogoOffset == 176;
        if(useTextLogo)
        {
            title = "easyco.exe";
        }
        
        // glitchTimer starts at 0, not below it, so the first PrintLogo call draws this
        // uncorrupted copy before the first re-roll.
        glitchedLogo = logo;

        StartCoroutine(IntroSequence());
    }
    /// <summary>
    /// Drops the gamepad zones collected before this program regained focus.
    /// </summary>
    public override void Resume()
    {
        nav.Clear();
    }

    /// <summary>
    /// The cursor resets to icon 112 each frame, and buttons raise it to 128 on hover or 160 while
    /// pressed. nav.DoInput runs before drawing, and DoZones runs only after every MouseOver call
    /// has registered its zone.
    /// </summary>
    public override void Draw()
    {
        mouseIcon = 112;

        nav.DoInput();

        // While a new game is starting, only this loading card is drawn, and it returns before any
        // phase screen.
        if(startingNewGame)
        {
            R.spr(48,160,R.width / 2 - 24,R.height / 2 - 24 - 24,48,48);
            R.fontOptions.mono = false;
            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
            R.fput(LocalizationDictionary.Translate("have an easy day"),R.width/2,R.height / 2 + 16,0,13,0,-1);
            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
            string[] strings = new string[]{"waiting for train   ","waiting for train.  ","waiting for train..."};
            // The index advances twice per second and wraps over the three strings; at time 1.2 it
            // is (int)2.4 % 3 = 2.
            string str = strings[(int)(Time.unscaledTime*2)%strings.Length];
            if(waitingForTrain)
                R.put(str,R.width/2-str.Length*4,R.height / 2 + 16 + 16);
            nav.DoZones();
            return;
        }

        if(introDone)
        {
            if(phase == 0)
            {
                DrawTitle();
            }
            else if(phase == 1)
            {
                FileSelectScreen();
                if(backButtonDown)
                    GoBack();
            }
            else if(phase == 2)
            {
                StartGameScreen();
                // The first back press only cancels a pending delete confirmation; a second press
                // drops the loaded save and returns to file select.
                if(backButtonDown)
                {
                    if(deleteConfirmation)
                        deleteConfirmation = false;
                    else
                        DeleteSaveAndGoBack();
                }
            }
        }

        nav.DoZones();
    }

    /// <summary>
    /// Reveals the ASCII logo in chunks: the character count is rounded down to a multiple of 18,
    /// so 0.5 of a 150-character string gives 75, which becomes 72. Before drawing, it switches to
    /// the new font and restores the previous setting afterwards.
    /// </summary>
    void PrintLogo(float percentFilled)
    {
        bool prevFont = LocalizationDictionary.localization.useOldFont;
        LocalizationDictionary.localization.useOldFont = false;
        if(glitchTimer <0)
        {
            // Picks the next re-corruption interval, 0 to 0.25 seconds of real time.
            glitchTimer = Random.value/4f;
            glitchedLogo = CorruptText(logo);
        }
        glitchTimer-= Time.unscaledDeltaTime;
        string str = glitchedLogo;
        int index = (int)(str.Length * percentFilled);
        index = (index/18)*18;
        // At full reveal the whole string is used, because rounding down to 18 could cut off its
        // tail.
        if(percentFilled == 1)
        {
            index = str.Length;
        }
        R.fontOptions.mono = true;
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
        // The reveal count goes into fput's last argument, where the other calls pass -1.
        R.fput(str,R.width/2,56,256,10,10,index);
        R.fontOptions.mono = false;
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
        LocalizationDictionary.localization.useOldFont = prevFont;
    }
    float glitchTimer;
    string glitchedLogo;
    string glitchChars = "     have an easy day!$$##()__/|";
    /// <summary>
    /// Each non-space character has a 0.5% chance of being swapped for a random glitch character.
    /// Spaces are kept, so the logo layout and line breaks stay intact.
    /// </summary>
    string CorruptText(string input)
    {
        string str = "";
        int totalLetters = Random.Range(0,input.Length);
        for(int i = 0; i < input.Length; i++)
        {
            if(input[i] != ' ' && Random.Range(0f,1f) < 0.005f)
                str += glitchChars[Random.Range(0,glitchChars.Length)];
            else
                str += input[i];
        }
        return str;
    }

    void ToNextScreen()
    {
        // From phase 2 this would wrap to 0, but the screens call it only from phases 0 and 1.
        phase = (phase+1)%3;
    }

    void GoBack()
    {
        phase = Mathf.Max(0,phase-1);
    }


    /// <summary>
    /// Loads the map index stored in the save, defaulting to deliverySceneIndex. It also marks the
    /// load as coming from the menu and turns on the rally toggle if the save has rally enabled.
    /// </summary>
    void LoadDelivery()
    {
        int lastBuildIndex = sSaveSystem.GetInt("deliveryCurrentLastMapBuildIndex",deliverySceneIndex);
        sSaveSystem.SetBool("deliveryLoadedFromMenu",true);
        if (sSaveSystem.GetBool("easyRally",false))
            sEasyRallyToggle.active = true;
        LoadScene(lastBuildIndex);
    }
    void LoadIntro()
    {
        // A new game goes through WaitForTrain rather than loading at once, so the loading card
        // shows first.
        StartCoroutine(WaitForTrain());
    }
    /// <summary>
    /// Writes rally starting values into the current save: start flag 0, tires, bumper and 20
    /// money. It then loads build index 11 and sets startingNewGame so Draw shows the loading card.
    /// </summary>
    void LoadRallyFirstTime()
    {
        sSaveSystem.SetBool("easyRally",true);
        sSaveSystem.SetInt("deliveryStartGame",0);
        sSaveSystem.SetBool("deliveryHasTires",true);
        sSaveSystem.SetBool("deliveryHasBumper",true);
        sSaveSystem.SetFloat("deliveryMoney",20);
        SceneTransition.LoadScene(11);
        startingNewGame = true;
    }

    bool startingNewGame;
    bool waitingForTrain;
    /// <summary>
    /// Draw shows the waiting card for 2 seconds. It then clears InterSceneData, resets the save,
    /// flags a fresh start and loads the intro scene.
    /// </summary>
    IEnumerator WaitForTrain()
    {
        startingNewGame = true;
        waitingForTrain = true;
        source.PlayOneShot(startupSound);
        source.pitch = 0.5f;
        // Real time: the title is paused, and scaled time stands still while it is.
        yield return new WaitForSecondsRealtime(2);


        InterSceneData data = FindFirstObjectByType<InterSceneData>();
        if(data)
            Destroy(data.gameObject);

        sSaveSystem.ResetSaveData();
        sSaveSystem.SetInt("deliveryStartGame",1);
        LoadScene(introSceneIndex);
    }
    void LoadRacing()
    {
        LoadScene(racingSceneIndex);
    }

    void QuitGame()
    {

        PauseSystem.pauseSystem.CloseGame();
    }



    /// <summary>
    /// Stops coroutines first so StayPaused cannot re-pause during the transition, then unpauses if
    /// needed.
    /// </summary>
    void LoadScene(int scene)
    {
        StopAllCoroutines();
        if(PauseSystem.paused)
            PauseSystem.pauseSystem.TogglePaused();
        SceneTransition.LoadScene(scene);
    }
    /// <summary>
    /// This is the confirmed yes of the delete dialog. It resets the loaded save, flags a fresh
    /// start, then destroys the save object and steps back to file select.
    /// </summary>
    void NewGame()
    {
        InterSceneData data = FindFirstObjectByType<InterSceneData>();
        if(data)
            Destroy(data.gameObject);

        sSaveSystem.ResetSaveData();
        sSaveSystem.SetInt("deliveryStartGame",1);
        
        DeleteSaveAndGoBack();
    }

    void OpenSettings()
    {
        // Switches to program 0 and toggles pause. StayPaused later switches back to program 1
        // once the game is unpaused while program 0 is still active.
        screenSystem.Resume(0);
        PauseSystem.pauseSystem.TogglePaused();
    }

    void FileSelectScreen()
    {
        // File buttons are stacked 24 px apart (16 tall plus an 8 px gap), so the third sits 48 px
        // below the first.
        Vector2 pos = new Vector2(R.width/2-64,R.height/2-32);
        float buttonHeight = 16;

        for(int i = 0; i < saveFiles.Length;i++)
        {
            FileButton(pos.x,pos.y+(buttonHeight+8)*i,128,buttonHeight,i);
        }

        Button("back",pos.x,pos.y + 32 + 36 + 24-8,"GoBack");
    }

    /// <summary>
    /// Destroys the current save-system object before instantiating the chosen prefab, then
    /// activates the copy and moves to phase 2.
    /// </summary>
    void SelectSaveFile(int index)
    {
        if(sSaveSystem.instance)
        {
            Destroy(sSaveSystem.instance.gameObject);
        }
        selectedSaveFile = Instantiate(saveFiles[index]);
        selectedSaveFile.SetActive(true);
        ToNextScreen();
    }
    /// <summary>
    /// Clears the confirmation, destroys the loaded save-system object and steps back one phase.
    /// </summary>
    void DeleteSaveAndGoBack()
    {
        deleteConfirmation = false;
        if(sSaveSystem.instance)
            Destroy(sSaveSystem.instance.gameObject);
        GoBack();
    }

    void StartGameScreen()
    {
        Vector2 pos = new Vector2(R.width/2-72,R.height/2-64);


        // A save without a money key is treated as empty, so it shows the new-game text and start
        // button, or the rally variant when startingRallyMode is set.
        if(!sSaveSystem.HasKey("deliveryMoney"))
        {
            float y1 = R.height / 2 - 5;
            string nText = newGameText;
            if(startingRallyMode)
                nText = "EasyCo EasyRally";
            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
            R.fput(LocalizationDictionary.Translate(nText),R.width / 2,y1,0,13,0,-1);
            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
            pos.x += 8;
            if(startingRallyMode)
                Button("start",pos.x,pos.y + 64 + 36,"LoadRallyFirstTime");
            else
            {
                Button("start",pos.x,pos.y + 64 + 36,"LoadIntro");
                Button("back",pos.x,pos.y + 64 + 36 + 24,"DeleteSaveAndGoBack");
            }
            return;
        }

        string footerText = "";
        float cashX = pos.x;
        // The whole 136x72 card acts as the resume button, and hovering is ignored during delete
        // confirmation. Hover shifts it 4 px right and pressing moves it 6 px back, so it sits 2
        // px left; release loads the game and skips the rest of the screen.
        if(!deleteConfirmation && MouseOver(pos.x,pos.y,136,72))
        {
            pos.x += 4;
            mouseIcon  = 128;
            if(mouseButton)
            {
                mouseIcon = 160;
                pos.x-=6;
            }
            if(mouseButtonUp)
            {
                LoadDelivery();
                return;
            }
            footerText = "resume game";
        }

        // drawBox takes tile coordinates, hence the divide by 8; 16x8 tiles is 128x64 pixels.
        drawBox(pos.x / 8,pos.y / 8 , 16, 8,false);



        R.fput(LocalizationDictionary.Translate("resume ?"),pos.x + 8,pos.y,0,13,0,-1);
        string money = ToMoney(sSaveSystem.GetFloat("deliveryMoney"));
        string fuel = LocalizationDictionary.Translate("#L fuel").Replace("#",Mathf.Floor(sSaveSystem.GetFloat("deliveryFuel")).ToString());
        // Integer division runs twice, then 1 is added: a stored 2000 gives 2000/24 = 83, then
        // 83/60 = 1, so the text reads day 2.
        string day = LocalizationDictionary.Translate("day #").Replace("#",(sSaveSystem.GetInt("deliveryTimePlayed")/24/60+1).ToString());
        string deliveries = LocalizationDictionary.Translate("# deliveries").Replace("#",sSaveSystem.GetInt("deliveryPackagesDelivered").ToString());

        R.fput(money,pos.x + 16,pos.y+11+4,0,13,0,-1);
        R.fput(fuel,pos.x + 16,pos.y+23+4,0,13,0,-1);
        R.fput(day,pos.x + 16,pos.y+35+4,0,13,0,-1);
        R.fput(deliveries,pos.x + 16,pos.y+47+4,0,13,0,-1);

        // Rebuilding x from the saved value keeps the buttons below still while the card shifts on
        // hover.
        pos.x = cashX + 8;


        if(!deleteConfirmation)
        {
            if(Button("delete",pos.x,pos.y + 64 + 24,"startDeleteConfirmation"))
                footerText = "delete save?";
        }
        else
        {
            R.fput(LocalizationDictionary.Translate("Are you sure?"),pos.x,pos.y + 64 + 14,0,13,0,-1);
            if(Button("no",pos.x+8,pos.y + 64 + 26,"stopDeleteConfirmation"))
                footerText = "back to safety";
            if(Button("yes",pos.x+8,pos.y + 64 + 38,"NewGame"))
                footerText = "all progress will be lost!";
        }

        Button("back",pos.x,pos.y + 64 + 36 + 24,"DeleteSaveAndGoBack");

        EasyRallyHack(pos);


        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
        R.fput(LocalizationDictionary.Translate(footerText),R.width/2,R.height - 32,0,13,0,-1);
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
    }

    /// <summary>
    /// Draws a sign that scrolls left to right on a 15 fps frame timer. zPos snaps to 4 px steps
    /// over a cycle of R.width*4+64 units at 60 per second: with a width of 256 that is 1088 units,
    /// about 18 seconds, with zPos running from -32 to 1052. The sign is therefore past the right
    /// edge most of the time.
    /// </summary>
    void EasyRallyHack(Vector3 pos)
    {
        bool active = sSaveSystem.GetBool("easyRally",false);


        int[] textPos = new int[]{176,0};
        int textFrames = 3;

        int[] signPos = new int[]{112,16};
        int[] lightFlash = new int[]{0,1,1,1};

        int[] arrowPos = new int[]{112,0};
        int arrowFrames = 4;


        int timer = (int)(Time.time*15);

        int zPos = (int)((((Time.time*60)%(R.width * 4 + 64))-32)/4)*4;

        int yPos = 32;

        // The arrow moves the opposite way at half speed; with a width of 256 it starts at 496
        // when zPos is 0.
        int easyPos = (R.width*4-32)/2-zPos/2;

        if(active)
        {
            // Once rally is enabled in the save, the sign drops to the bottom and the arrow points
            // at the resume card only while the card is hovered.
            yPos = R.height - 32;
        }

        R.spr(textPos[0]+((timer%textFrames)*16),textPos[1],(zPos-16),yPos);
        R.spr(signPos[0]+(lightFlash[timer%lightFlash.Length]*16),signPos[1],(zPos),yPos);

        if(active)
        {
            if(MouseOver(pos.x-8,pos.y,136,72))
                R.spr(arrowPos[0]+((timer%arrowFrames)*16),arrowPos[1],pos.x - 20,pos.y+4);
        }
        else
        {
            R.spr(arrowPos[0]+((timer%arrowFrames)*16),arrowPos[1],easyPos,yPos);
            // A click within 32 px of either sprite, anywhere above yPos+16, opens the
            // confirmation dialog. startingRallyMode stays set, so a later empty-save screen
            // offers the rally start instead of the normal one.
            bool rHit = mouse.x > zPos - 32 && mouse.x < zPos + 16 + 32;
            bool lHit = mouse.x > easyPos - 32 && mouse.x < easyPos+16 + 32;
            if(mouse.y < yPos + 16 && (lHit || rHit))
            {
                mouseIcon = 128;
                if(mouseButton)
                  mouseIcon = 160;
                if(mouseButtonUp)
                {
                    deleteConfirmation = true;
                    startingRallyMode = true;
                }
            }
            if(deleteConfirmation) 
                R.spr(144 + ((timer%4)*16),16,pos.x - 24,pos.y+4);
        }
    }

    /// <summary>
    /// Whole part is truncated and cents are padded to two digits: 12.5 gives "$12.50" and 20 gives
    /// "$20.00".
    /// </summary>
    string ToMoney(float n)
    {
        float whole = (int)n;
        string dec = ((int)(n*100)%100)+"";
        if(dec.Length <2)
            dec = "0"+dec;
        return "$"+whole + "."+dec;
    }


    void DrawTitle()
    {
        R.fontOptions.mono = false;

        if(status != "startup complete")
        {
            string[] s = status.Split('\n');
            for(int i = 0; i < s.Length; i++)
               R.fput(s[i],32,128+i*13);
            BlinkingCursor(32,128+s.Length*13);
            if(mouseButtonUp)
            {
                StopAllCoroutines();
                StartCoroutine(StayPaused());
                cameraBlocker.SetActive(false);
                StartCoroutine(LogoSequence());
            }
            return;
        }
        
        if(!drawTitle)
            return;

        if(useTextLogo)
        {
            PrintLogo(1);
        }
        else
        {
            // The sprite logo is drawn as two 224x64 strips, the rows LogoSequence reveals one
            // after the other.
            R.spr(0,32 + titleLogoOffset,R.width/2-112,48,224,64);
            R.spr(0,96 + titleLogoOffset,R.width/2-112,48,224,64);
        }
        

        float x = R.width/2;
        float y = 112;


        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
        x -= 96;
        Button("play",x,y+18,"ToNextScreen");
        Button("options",x,y+18+12,"OpenSettings");
        Button("quit",x,y+18+12+12,"QuitGame");

        Button("english",x,R.height - 32,"ChangeLanguage");
        // The font toggle only appears while language 0 is selected.
        if(LocalizationDictionary.localization.selectedLanguage == 0)
        Button("font",x,R.height - 32 - 12,"ToggleFontType");
        

        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
        // Leaving the title always clears a pending delete confirmation.
        deleteConfirmation = false;
    }

    void ToggleFontType()
    {
        LocalizationDictionary.localization.useOldFont = !LocalizationDictionary.localization.useOldFont;
        // Stored as 1 or 0 in PlayerPrefs.
        PlayerPrefs.SetInt("oldFontUsage",LocalizationDictionary.localization.useOldFont ? 1 : 0);
    }
    void ChangeLanguage()
    {
        // Cycles through 13 language indices, wrapping to 0, and stores the choice in PlayerPrefs.
        LocalizationDictionary.localization.selectedLanguage = (LocalizationDictionary.localization.selectedLanguage+1) % 13;
        PlayerPrefs.SetInt("selectedLanguage",LocalizationDictionary.localization.selectedLanguage);
    }

    void stopDeleteConfirmation()
    {
        deleteConfirmation = false;
    }
    void startDeleteConfirmation()
    {
        deleteConfirmation = true;
    }

    /// <summary>
    /// Hover lifts the button 4 px and pressing drops it back. The box is drawn in tiles starting 4
    /// px outside the label area. The callback name must match a method of this class, and Invoke
    /// runs it after this call rather than inside it. Returns whether it is hovered.
    /// </summary>
    bool Button(string label,float x,float y,float w,float h,string callBack)
    {
        bool hit = false;

        if(MouseOver(x,y,w,h))
        {
            y -= 4;
            mouseIcon = 128;
            hit = true;
            if(mouseButton)
            {
                mouseIcon = 160;
                y+=4;
            }
            if(mouseButtonUp)
            {
                Invoke(callBack,0);
            }
        }
        drawBox((x-4)/8,(y-4)/8,w/8,h/8 );
        R.put(label,x+w/2-(label.Length*4),y+h/2-4);

        return hit;
    }

    /// <summary>
    /// The label fills "#" with the one-based index, so index 1 reads File 2. The icon uses sprite
    /// 96, or 80 on hover, and the box is drawn only while hovered.
    /// </summary>
    bool FileButton(float x,float y, float w, float h,int index)
    {
        string label = LocalizationDictionary.Translate("File #");
        label = label.Replace("#",(index+1).ToString());

        bool hit = false;
        int spriteIndex = 96;
        
        if(MouseOver(x,y,w,h))
        {
            spriteIndex = 80;
            x +=4;
            mouseIcon = 128;
            hit = true;
            if(mouseButton)
            {
                mouseIcon = 160;
                x-=4;
            }
            if(mouseButtonUp)
            {
                SelectSaveFile(index);
            }
            drawBox((x-4)/8,(y-4)/8,w/8,h/8 );
        }
        R.fput(label,x+24,y+h/2-4,0,13,0,-1);
        R.spr(spriteIndex,0,x + 8,y+3,10,10);
        return hit;
    }


    bool Button(string label,float x,float y,string callback)
    {
        bool hit = false;
        label = LocalizationDictionary.Translate(label);
        // The hit area starts 32 px left of the text, so the ">" marker counts. It is 10 px tall
        // and at least 160 px wide, or 8 px per character if the label is longer.
        if(MouseOver(x-32,y-1,Mathf.Max(label.Length*8,160),10))
        {
            mouseIcon = 128;
            x+=2;
            float extraX = 24;
            // Centred labels put the marker 8 px left instead of 24.
            if(R.fontOptions.alignment == sFancyText.FontOptions.Alignment.center)
            {
                extraX = 8;
            }
            R.fput(">",x-extraX,y,0,13,0,-1);
            
            hit = true;
            if(mouseButton)
            {
                x-=4;
                mouseIcon = 160;
            }
            if(mouseButtonUp)
            {   
                Invoke(callback,0);
            }
        }
        R.fput(label,x,y,0,13,0,-1);
        return hit;
    }
    
    /// <summary>
    /// Uses strict bounds, so edges don't count. It registers every rectangle tested as a gamepad
    /// zone, so each button drawn this frame becomes navigable; the Rect overload registers
    /// nothing.
    /// </summary>
    bool MouseOver(float x,float y,float w,float h)
    {
        bool xover = mouse.x > x && mouse.x < x+w;
        bool yover = mouse.y > y && mouse.y < y+h;
        nav.Add(x,y,w,h);
        return xover && yover;
    }
    bool MouseOver(Rect r)
    {
        bool xover = mouse.x > r.x && mouse.x < r.x + r.width;
        bool yover = mouse.y > r.y && mouse.y < r.y + r.height;
        return xover && yover;
    }

    /// <summary>
    /// Three timed stages each end early on a mouse release: the optional key wait, 3 seconds of
    /// cursor and 5 seconds of scrolling text. Then it sets introDone so Draw shows DrawTitle and
    /// adds status lines before starting the logo.
    /// </summary>
    IEnumerator IntroSequence()
    {
        float inputDelay = 0;
        if(!skipButtonPress)
        {
            while(!Input.anyKey || inputDelay < 2)
            {
                R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
                if(Time.time % 2 > 1)
                    R.fput(LocalizationDictionary.Translate("press any button"),R.width/2,R.height/2 - 4,0,13,0,-1);
                inputDelay+=Time.unscaledDeltaTime;
                yield return null;
            }
        }
        float t = 0;
        while(t < 3 && !mouseButtonUp)
        {
            BlinkingCursor(16,16);
            yield return null;
            t+=Time.unscaledDeltaTime;
        }

   
        yield return null;
        source.Play();
        string[] rawLines = introNonsenseText.Split('\n');

        t = 0;
        while(t < 5 && !mouseButtonUp)
        {
            int lineStop = (int)Mathf.Lerp(0,rawLines.Length,t/5f);
            int start = Mathf.Max(0,lineStop-30);
            for(int i = 0; i < lineStop-start; i++)
            {
                R.fput(rawLines[i+start],10,16+i*12);
            }
            yield return null;
            t+=Time.unscaledDeltaTime;
        }
        

        yield return null;
        introDone = true;


        yield return null;
        yield return new WaitForSecondsRealtime(1);

        // AddStatus is yielded, so each piece of text appears and its delay passes before the next
        // one is added.
        yield return AddStatus("\ncoreProcessingUnit: ",1);
        yield return AddStatus("active",1);
        yield return AddStatus("\nopticalSensors: ",0.5f);
        menuCamera.SetActive(true);
        yield return new WaitForSecondsRealtime(0.5f);
        yield return AddStatus("active",1f);
        yield return AddStatus("\nstatus: ",1f);
        yield return AddStatus("ready",1f);
        StartCoroutine(LogoSequence());
    }
    /// <summary>
    /// Setting the sentinel makes DrawTitle stop showing status while this coroutine draws the
    /// 2-second reveal. It swaps the looping sound for the startup sound, at half pitch for the
    /// alternate title, and finally sets drawTitle.
    /// </summary>
    IEnumerator LogoSequence()
    {
        status = "startup complete";
        source.Stop();
        GetComponent<AudioLowPassFilter>().enabled = false;
        source.PlayOneShot(startupSound);
        if(titleLogoOffset == 176)
            source.pitch = 0.5f;
        
        float duration = 2;
        if(useTextLogo)
        {
            float t = 0;       
            while(t < duration)
            {
                PrintLogo(t/duration);
                yield return null;
                t+=Time.unscaledDeltaTime;
            }
        }
        else
        {
            float t = 0;
            while(t < duration)
            {
                R.spriteSheet = spriteSheet;
                // Reveal runs from 0 to 128: the top strip grows to 64 first, then the bottom one,
                // so at t = 1.5 the value 96 shows all of the top and 32 px of the bottom.
                float reveal = Mathf.Lerp(0,128,t/duration);
                R.spr(0,32+titleLogoOffset,R.width/2-112,48,224,Mathf.Min(64,reveal));
                R.spr(0,96+titleLogoOffset,R.width/2-112,48,224,Mathf.Max(0,reveal-64));
                yield return null;
                t+=Time.unscaledDeltaTime;
            }
        }
        drawTitle = true;
    }
    IEnumerator AddStatus(string s,float delay)
    {
        status += s;
        yield return new WaitForSecondsRealtime(delay);
    }
    
    /// <summary>
    /// Visible for 0.2 seconds out of every 0.4 seconds of real time.
    /// </summary>
    void BlinkingCursor(float x,float y)
    {
        if(Time.unscaledTime % 0.4f < 0.2f)
            R.put("_",x,y);
    }

    /// <summary>
    /// Loops forever: whenever the game is unpaused, it pauses again 0.11 seconds of real time
    /// later. If program 0 was active at the last check and still is, it first switches to program
    /// 1.
    /// </summary>
    IEnumerator StayPaused(bool delay = false)
    {
        if(delay)
            yield return new WaitForSecondsRealtime(1);
        float screenIndex = screenSystem.programIndex;
        while(true)
        {
            yield return new WaitUntil(()=>{return !PauseSystem.paused;});
            if(screenIndex == 0 && screenSystem.programIndex == 0)
            {
                screenSystem.Resume(1);
            }
            yield return new WaitForSecondsRealtime(0.11f);
            if(!PauseSystem.paused)
                PauseSystem.pauseSystem.TogglePaused();
            screenIndex = screenSystem.programIndex;
        }
    }
    /// <summary>
    /// The mirror loop: each time pause turns on, it toggles it back off.
    /// </summary>
    IEnumerator StayUnpaused()
    {
        while(true)
        {
            yield return new WaitUntil(()=>{return PauseSystem.paused;});
            PauseSystem.pauseSystem.TogglePaused();
        }
    }
}
