/*
 * Runs a small bird-feeder game inside a desktop window. Clicking inside the feeder scatters
 * seeds, and birds appear as the free seed count grows. Each bird is driven by a coroutine that
 * claims a seed, moving it from the free list to the taken list. The bird waits to reach the seed,
 * pecks, and drops the seed, and it flies off once no free seeds remain. The per-frame drawing
 * moves seeds and birds with simple physics on unscaled time and removes leaving birds that are
 * far away. FrameUpdate has to supply the renderer and program before DrawGame runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class sBirdFeeder : MonoBehaviour
{
    private MiniRenderer R;
    private ScreenProgram M;
    
    public Texture spriteSheet;
    
    List<Seed> seeds;
    List<Seed> takenSeeds;
    List<Bird> birds;

    void Start()
    {
        seeds = new List<Seed>();
        takenSeeds = new List<Seed>();
        birds = new List<Bird>();
        
        // Six seeds start at (170, 96), enough for one bird.
        for (int i = 0; i < 6; i++)
        {
            seeds.Add(new Seed(new Vector2(170, 96)));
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
        var p = new Rect(view.position * 8, view.size * 8);

        DrawGame(p);
    }

    public void DrawGame(Rect p)
    {
        // The feeder is the window inset by 16 pixels on every side, and only clicks inside it add
        // seeds.
        var feeder = new Rect(p.position + Vector2.one * 16, p.size - Vector2.one * 32);
        
        var last = R.spriteSheet;
        // The sprite sheet is swapped for this game and restored at the end of DrawGame, so other
        // programs keep their own sheet.
        R.spriteSheet = spriteSheet;
        
        // At most one bird is added per frame, and only while birds number fewer than a fifth of
        // the free seeds. Six seeds allow one bird and ten allow two. Claimed seeds no longer
        // count.
        if (birds.Count < seeds.Count / 5)
        {
            birds.Add(NewBird(p));
        }

        if (InRect(M.mouse, feeder) && M.mouseButtonDown)
        {
            // Seed positions are kept relative to the window top, and DrawSeed adds the window y
            // back.
            seeds.Add(new Seed(M.mouse + Vector2.up * (16 - p.y)));
        }
        
        for (int i = seeds.Count - 1; i >= 0; i--)
        {
            var s = seeds[i];
            
            DrawSeed(s, p.y);
        }
        
        for (int i = takenSeeds.Count - 1; i >= 0; i--)
        {
            var s = takenSeeds[i];
            
            DrawSeed(s, p.y);
        }
        
        for (int i = birds.Count - 1; i >= 0 ; i--)
        {
            Bird b = birds[i];
            
            DrawBird(b, p);
        }
        
        R.spriteSheet = last;

        // The previous mouse position lets DrawBird tell whether the mouse moved this frame.
        pmouse = new Vector2(M.mouse.x, M.mouse.y);
    }

    bool InRect(Vector2 p, Rect r)
    {
        // Points on an edge count as outside.
        var x = p.x > r.x && p.x < r.x + r.width;
        var y = p.y > r.y && p.y < r.y + r.height;
        
        return x && y;
    }

    private Vector2 pmouse;

    void DrawBird(Bird b, Rect r)
    {
        // Gravity pulls height down at 32 per second squared. A leaving bird has its vertical
        // speed pinned at 16, so it rises steadily.
        b.vh -= 32 * Time.unscaledDeltaTime;
        if (b.dead)
            b.vh = 16.0f;

        b.h += b.vh * Time.unscaledDeltaTime;
        
        if (b.h < 0)
            b.h = 0;
        
        
        if (!b.dead && !b.spooked)
        {
            // The bird walks toward its claimed seed at 48 pixels per second and stops within 4
            // pixels, the same distance the coroutine waits for.
            b.v = (b.seed.p - b.p).normalized * 48;

            if (Vector2.Distance(b.p, b.seed.p) <= 4)
                b.v = Vector2.zero;
        }

        if (b.spooked)
        {
            // A spooked bird backs away from its seed at 16 pixels per second until it lands.
            b.v = (b.seed.p - b.p).normalized * -16f;

            if (b.h == 0)
                b.spooked = false;
        }
        
        // Only mouse movement within 32 pixels spooks a bird that is not leaving, and it starts a
        // hop at 32.
        if ((pmouse - M.mouse).magnitude > 0)
        {
            if (Vector2.Distance(M.mouse - Vector2.up * r.y, b.p) < 32 && b.spooked == false && !b.dead)
            {
                b.spooked = true;
                b.vh = 32;
            }
        }
        
        b.p += b.v * Time.unscaledDeltaTime;

        // Facing changes only above 0.1 of horizontal speed, so a stopped bird keeps its last
        // facing.
        if (b.v.x < -0.1f) b.flip = true;
        if (b.v.x > 0.1f) b.flip = false;

        int sprite = 0;
        // Airborne birds alternate frames 7 and 8, and walking birds cycle frames 2 to 5 at 12 per
        // second. A standing bird shows frame 1 while its peck timer runs, and frame 0 otherwise.
        if (b.h > 0)
        {
            int[] stipled = {7, 8};
            sprite = stipled[(int)(Time.unscaledTime * 12) % stipled.Length];
        }
        else if (b.v.magnitude > 0.1)
        {
            int[] leggy = { 2, 3, 4, 5};
            sprite = leggy[(int)(Time.unscaledTime * 12) % leggy.Length];
        }
        else
        {
            if (b.peckTimer > 0)
            {
                b.peckTimer -= Time.unscaledDeltaTime;
                sprite = 1;
            }
        }
        
        // Frames are 16 pixels apart on the sheet, starting at x = 16, so frame 3 is read from x =
        // 64.
        R.spr(16 + sprite * 16, 0, (int)b.p.x - 8, (int)(b.p.y - b.h + r.y - 16), 16, 16, b.flip);

        // A leaving bird is removed once it is more than 256 pixels from the point where new birds
        // are centred.
        if (b.dead && Vector2.Distance(b.p, new Vector2(R.width/2, r.height/2)) > 256)
        {
            birds.Remove(b);
        }
    }

    IEnumerator DoBird(Bird b)
    {
        while (seeds.Count > 0)
        {
            // Taking the seed off the free list at once stops two birds from claiming it. The seed
            // is still drawn from the taken list until it has been pecked.
            var toEat = seeds[UnityEngine.Random.Range(0, seeds.Count)];
            seeds.Remove(toEat);
            takenSeeds.Add(toEat);
            b.seed = toEat;
            
            yield return new WaitUntil(() => Vector2.Distance(b.p, toEat.p) < 4);

            // The integer Range excludes its upper bound, so there are two to five pecks, each
            // after a delay of 0.2 to 1 second.
            var pecks = UnityEngine.Random.Range(2, 6);
            //pecking
            for (int i = 0; i < pecks; i++)
            {
                var delay = UnityEngine.Random.Range(0.2f, 1f);
                yield return new WaitForSecondsRealtime(delay);
                b.peckTimer = 0.1f;
            }
            
            // A pecked seed leaves both lists and is no longer drawn.
            takenSeeds.Remove(toEat);
            
            yield return new WaitForSecondsRealtime(1);
        }
        
        //fly away
        b.dead = true;
        b.v = UnityEngine.Random.insideUnitCircle.normalized * 64;
        // The flight direction is random, but its y component is forced to be non-positive.
        b.v.y = -Mathf.Abs(b.v.y);
    }

    Bird NewBird(Rect r)
    {
        // New birds start 256 pixels from the centre, in a random direction.
        var b = new Bird(UnityEngine.Random.insideUnitCircle.normalized * 256 + new Vector2(R.width/2, r.height / 2));
        StartCoroutine(DoBird(b));

        return b;
    }

    void DrawSeed(Seed s, float y)
    {
        s.vh -= 64 * Time.unscaledDeltaTime;
        
        s.h += s.vh * Time.unscaledDeltaTime;
        
        if (s.h < 0)
        {
            s.h = 0;
            // On landing a seed bounces back with half its vertical speed, and its spin and drift
            // slow down.
            s.vh = Mathf.Abs(s.vh * 0.5f);
            s.vf *= 0.5f;
            s.v *= 0.6f;
        }
        
        s.p += s.v * Time.unscaledDeltaTime;
        s.f += s.vf * Time.unscaledDeltaTime;
        
        // The cast binds before % and *, so a spin f of 5.7 gives 5 % 4 = 1 and sprite x 176.
        int sprite = (160 + (int)s.f % 4 * 16);
        
        R.spr(sprite, 0, (int)(s.p.x - 2), (int)(s.p.y - 2 - s.h + y), 16, 16);

    }

    class Bird
    {
        public Vector2 p;
        public Vector2 v;
        public float h = 16;
        public float vh = 64;
        public Seed seed;
        public float peckTimer;
        public bool dead = false;
        public bool flip = false;
        public bool spooked = false;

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
        /// Integer Range gives a starting frame from 0 to 3.
        /// </summary>
        public float f = Random.Range(0, 4);

        public Seed(Vector2 pos)
        {
            p = pos;
            v = Random.insideUnitCircle * 32;
            h = 16;
        }
    }
}
