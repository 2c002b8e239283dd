/*
 * Draws two things into desktop windows: a console that shows recent log messages, and a minigame
 * where birds eat seeds. While this component is enabled, Log is subscribed to Unity's
 * logMessageReceived and prepends each message to a shared string that DrawTerminal prints.
 * DrawGame lets clicks drop seeds, adds birds based on how many seeds are left, and steps each
 * seed's and bird's motion as it draws them. Each bird runs a DoBird coroutine that claims seeds
 * one at a time until none remain, then flies off and is removed. pmouse keeps the previous
 * frame's mouse position so movement can be detected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using System.Linq;
using System;

public class TerminalDotExe : MonoBehaviour
{
    MiniRenderer R;
    ScreenProgram M;
    public Texture spriteSheet;

    /// <summary>
    /// The log is static, so every instance shares one log.
    /// </summary>
    static string myLog = "";

    List<Seed> seeds;
    List<Seed> takenSeeds;
    List<Bird> birds;
    Vector2 pmouse;

    void Start()
    {
        seeds = new List<Seed>();
        takenSeeds = new List<Seed>();
        birds = new List<Bird>();

        // The game starts with six seeds, all dropped from the same point.
        for (int i = 0; i < 6; i++)
        {
            seeds.Add(new(new Vector2(170, 96)));
        }
    }

    public void SetRenderer(MiniRenderer renderer)
    {
        R = renderer;
    }

    public void SetProgram(ScreenProgram program)
    {
        M = program;
    }

    public void FrameUpdate(DesktopDotExe.WindowView view)
    {
        M = view.M;
        R = view.R;

        // View position and size are in 8-pixel cells and are converted to pixels here.
        Rect window = new Rect(view.position*8, view.size*8);

        DrawTerminal(window);
    }

    void OnEnable()
    {
        Application.logMessageReceived += Log;
    }
    void OnDisable()
    {
        Application.logMessageReceived -= Log;
    }
    string logOutput;
    string stack;
    public void Log(string logString, string stackTrace, LogType type)
    {
        logOutput = logString;
        if(logOutput=="")
            return;
        // The newest message goes first, separated by a space.
        myLog = logOutput + " " + myLog;

        // Once the log passes 3000 characters it is cut to its first 2500, dropping the oldest
        // text. For example, 3010 characters become 2500.
        if(myLog.Length > 3000)
        {
            myLog = myLog.Substring(0, 2500);
        }
    }

    void DrawTerminal(Rect p)
    {
        R.fput(myLog, p.x + 8, p.y + 8, p.width, 14, 3000, -1);
    }

    public void DrawGame(Rect p)
    {
        // The clickable play area is inset 16 pixels from each edge of the window.
        Rect area = new Rect(p.position + Vector2.one * 16, p.size - Vector2.one * 32);
        var sheet = R.spriteSheet;
        R.spriteSheet = spriteSheet;

        // Adds at most one bird per frame while there are fewer birds than one per five untaken
        // seeds. With the initial six seeds, 6/5 = 1, so one bird appears. Leaving birds still
        // count until they are removed.
        if(birds.Count < seeds.Count / 5)
            birds.Add(NewBird(p));

        if(InRect(M.mouse, area) && M.mouseButtonDown)
        {
            // Seed y is stored without the window's y, which DrawSeed adds back. The +16 cancels
            // the starting height of 16, so the seed is drawn at screen y = mouse.y + 16 - p.y - 2
            // - 16 + p.y = mouse.y - 2.
            seeds.Add(new ((M.mouse) + Vector2.up * (16 - p.y)));
        }
        for (int i = seeds.Count-1; i >= 0; i--)
        {
            DrawSeed(seeds[i], p.y);
        }
        for (int i = takenSeeds.Count-1; i >= 0; i--)
        {
            DrawSeed(takenSeeds[i], p.y);
        }

        // Iterates backwards because DrawBird can remove the bird it is drawing from the list.
        for (int i = birds.Count-1; i >= 0; i--)
        {
            DrawBird(birds[i], p);
        }

        // Restores the renderer's sprite sheet so other windows are unaffected by this game's
        // sheet.
        R.spriteSheet = sheet;

        // Recorded after the birds are drawn, so next frame's spook check compares against this
        // frame's mouse position.
        pmouse = new(M.mouse.x, M.mouse.y);
    }

    bool InRect(Vector2 p, Rect r)
    {
        // The bounds are strict, so a point on the edge counts as outside.
        bool x = p.x > r.x && p.x < r.x + r.width;
        bool y = p.y > r.y && p.y < r.y + r.height;

        return x && y;
    }
    void DrawBird(Bird b, Rect r)
    {
        // Height falls under a gravity of 32 px/s². A leaving bird has its vertical speed fixed at
        // 16, so it rises steadily.
        b.vh -= 32 * Time.unscaledDeltaTime;
        if(b.dead)
            b.vh = 16;

        b.h += b.vh * Time.unscaledDeltaTime;
        if(b.h < 0)
            b.h = 0;

        if(!b.dead && !b.spooked)
        {
            // A bird walks toward its seed at 48 px/s and stops within 4 px, matching the arrival
            // test in DoBird.
            b.v = (b.seed.p - b.p).normalized * 48;
            if(Vector2.Distance(b.p, b.seed.p) <=4)
                b.v = Vector2.zero;
        }
        if(b.spooked)
        {
            // A spooked bird backs away from its seed at 16 px/s until it lands (h returns to 0),
            // which ends the spook.
            b.v = (b.seed.p - b.p).normalized * -16;
            if(b.h == 0)
                b.spooked = false;
        }

        // Any mouse movement within 32 pixels makes a bird that is not leaving hop and back away
        // from its seed until it lands.
        if((pmouse - M.mouse).magnitude > 0 && Vector2.Distance(M.mouse - Vector2.up * r.y, b.p) < 32 && !b.spooked && !b.dead)
        {
            b.spooked = true;
            // Gives the bird a short hop. Its landing ends the spooked state.
            b.vh = 32;
        }

        b.p += b.v * Time.unscaledDeltaTime;

        if(b.v.x < -0.1f)
            b.flip = true;
        if(b.v.x > 0.1f)
            b.flip = false;

        int sprite = 0;
        if(b.h > 0)
        {
            // Sprite choice: airborne alternates frames 7 and 8, walking cycles frames 2 to 5,
            // both at 12 frames per second; pecking shows frame 1; standing still shows frame 0.
            // The sheet x is 16 + sprite*16, so frame 3 is read at x = 64.
            sprite = (new int[]{7,8})[(int)(Time.unscaledTime*12)%2];
        }
        else if(b.v.magnitude > 0.1)
        {
            sprite = (new int[]{2,3,4,5})[(int)(Time.unscaledTime*12)%4];
        }
        else if(b.peckTimer > 0)
        {
            b.peckTimer-= Time.unscaledDeltaTime;
            sprite = 1;
        }

        R.spr(16 + sprite*16, 0, (int)b.p.x-8, (int)(b.p.y - b.h + r.y - 16), 16, 16, b.flip);

        if(b.dead)
        {
            // A leaving bird is removed once it is more than 256 px from the point NewBird spawns
            // around, which is the same radius it spawned at.
            if(Vector2.Distance(b.p, new Vector2(R.width/2, r.height/2)) > 256)
                birds.Remove(b);
        }
    }
    /// <summary>
    /// The claimed seed moves to takenSeeds, so no other bird picks it but it is still drawn. After
    /// arriving, the bird pecks 2 to 5 times (the integer upper bound is excluded), each peck after
    /// a delay of 0.2 to 1 real seconds. Each peck sets peckTimer to show the peck sprite for 0.1
    /// s. The seed is then removed as eaten. When no seeds are left, the bird leaves at 64 px/s
    /// with a y velocity that is zero or negative.
    /// </summary>
    IEnumerator DoBird(Bird b)
    {
        while(seeds.Count > 0)
        {
            Seed seed = seeds[UnityEngine.Random.Range(0, seeds.Count)];
            seeds.Remove(seed);
            takenSeeds.Add(seed);

            b.seed = seed;

            yield return new WaitUntil(()=> Vector2.Distance(b.p, seed.p) < 4);

            int pecks = UnityEngine.Random.Range(2,6);
            for (int i = 0; i < pecks; i++)
            {
                float delay = UnityEngine.Random.Range(0.2f,1);
                yield return new WaitForSecondsRealtime(delay);
                b.peckTimer = 0.1f;
            }

            takenSeeds.Remove(seed);
            yield return new WaitForSecondsRealtime(1);
        }

        b.dead = true;
        b.v = UnityEngine.Random.insideUnitCircle.normalized * 64;
        b.v.y = -Mathf.Abs(b.v.y);
    }
    Bird NewBird(Rect r)
    {
        // New birds appear on a circle of radius 256 around the window's center, so they walk in
        // from off screen.
        Bird b = new(UnityEngine.Random.insideUnitCircle.normalized*256+new Vector2(R.width/2, r.height/2));

        StartCoroutine(DoBird(b));

        return b;
    }
    void DrawSeed(Seed s, float y)
    {
        // Seeds fall at 64 px/s². On landing, a seed bounces with half its vertical speed, halves
        // its spin rate and keeps 60% of its ground speed, so it settles over a few bounces.
        s.vh -= 64 * Time.unscaledDeltaTime;

        s.h += s.vh * Time.unscaledDeltaTime;
        if(s.h < 0)
        {
            s.h = 0;
            s.vh = Mathf.Abs(s.vh*0.5f);
            s.vf*=0.5f;
            s.v *= 0.6f;
        }

        s.p += s.v * Time.unscaledDeltaTime;
        s.f += s.vf * Time.unscaledDeltaTime;
        // f cycles through four sprite frames at sheet x 160, 176, 192 and 208.
        int sprite = 160 + ((int)s.f)%4 * 16;
        R.spr(sprite, 0, (int)s.p.x-2, (int)(s.p.y-2 - s.h + y), 16, 16);
    }

    class Bird
    {
        public Vector2 p;
        public Vector2 v;

        public float h = 16;
        public float vh = 64;

        public Seed seed;
        
        public float peckTimer;
        public bool dead;
        public bool flip;


        public bool spooked;
        public Bird(Vector2 p)
        {
            this.p = p;
        }
    }
    class Seed
    {
        public Vector2 p;
        public Vector2 v;

        public float h = 16;
        public float vh = 16;
        
        public float vf = 16;

        /// <summary>
        /// Integer arguments select the int overload, so the starting frame is a whole number from
        /// 0 to 3.
        /// </summary>
        public float f = UnityEngine.Random.Range(0,4);

        public Seed(Vector2 pos)
        {
            p = pos;
            v = UnityEngine.Random.insideUnitCircle*32;
            h = 16;
        }
    }
}
