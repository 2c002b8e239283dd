/*
 * Tracks goals whose progress is the number of active scene objects, saves that state in the save
 * system, and draws a goals window and a smaller widget. Start restores each goal from its save.
 * UpdateGoals then runs once a second after three seconds: it makes a goal visible when its
 * enabler object becomes active, recounts progress, and raises HUD and desktop notifications. Of
 * the main goals, only the first visible incomplete one can announce it is ready, while any side
 * goal can. A goal becomes complete only in DrawGoal, when it is at full progress and the mouse is
 * released over it, which also spawns particles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class sGoals : MonoBehaviour
{
    DesktopDotExe M;
    MiniRenderer R;
    DesktopDotExe.WindowView view;
    int size = 48;
    
    public Goal[] goals;
    public Goal[] sideGoals;
	[HideInInspector] public Goal selectedGoal {get; set;}
    private Goal hoveredGoal;
    List<Particle> particles;
    sHUD hud;
    DesktopDotExe desktop;
    /// <summary>
    /// All goals drawn in a frame share this one timer.
    /// </summary>
    float doubleClickTimer;
    /// <summary>
    /// UpdateGoal sets this whenever a goal's saved values change, and UpdateGoals then ends its
    /// current list loop.
    /// </summary>
    bool newGoalJustStarted;
    bool hasGoalNotifications;
 
    void Start()
	{
        particles = new List<Particle>();
		hud = FindFirstObjectByType<sHUD>();
		desktop = FindFirstObjectByType<DesktopDotExe>();
		selectedGoal = null;
		
		SetupGoals(goals);
        SetupGoals(sideGoals);
        InvokeRepeating(nameof(UpdateGoals), 3f, 1f);
	}

    private void Update()
    {
        if (hasGoalNotifications && PauseSystem.paused)
        {
            hasGoalNotifications = false;
        }
    }

    public void SetupGoals(Goal[] goals)
    {
        foreach (var g in goals)
		{
			g.progress = sSaveSystem.GetInt("deliveryGoal_" + g.name + "_progress", 0);
			// The total defaults to 1, so a goal with nothing saved shows 0/1.
			g.progressTotal = sSaveSystem.GetInt("deliveryGoal_" + g.name + "_progressTotal", 1);
			g.visible = sSaveSystem.GetBool("deliveryGoal_" + g.name + "_visible", g.visible);
			g.complete = sSaveSystem.GetBool("deliveryGoal_" + g.name + "_complete", false);
			
			// Restoring a visible goal activates its enabler, so the reveal check in UpdateGoal
			// stays true on later runs.
			if (g.visible && g.enabler)
			{
				g.enabler.SetActive(true);
			}
		}
    }

    public void UpdateGoals()
    {
        Goal canBeCompleted = null;
		for(int i = 0; i < goals.Length; i++)
		{
			// This keeps the first visible incomplete main goal. Goals after it are still
			// recounted but cannot announce completion.
			if (canBeCompleted == null && goals[i].complete == false && goals[i].visible == true)
			{
				canBeCompleted = goals[i];
			}
				
			UpdateGoal(goals[i], canBeCompleted == goals[i]);
			
			if (canBeCompleted == goals[i] && goals[i].complete == false && goals[i].progress == goals[i].progressTotal)
			{
				hasGoalNotifications = true;
			}
				
			// Stopping after a changed goal means each list saves at most one goal per call.
			if (newGoalJustStarted)
			{
                newGoalJustStarted = false;
                break;
            }
        }
		
		for (int i = 0; i < sideGoals.Length; i++)
		{
			UpdateGoal(sideGoals[i], true);
            
            if (sideGoals[i].complete == false && sideGoals[i].progress == sideGoals[i].progressTotal)
            {
                hasGoalNotifications = true;
            }
            
            if (newGoalJustStarted)
            {
                newGoalJustStarted = false;
                break;
            }
            
        }

        if (!hud.skipGoalNotifs)
        {
            hud.hasGoalNotifications = hasGoalNotifications;
        }
    }
    
	public void UpdateGoal (Goal goal, bool canBeCompleted)
	{
        // The snapshot is the three values concatenated. For example, progress 2, total 5 and
        // visible gives "25True".
        string old = goal.progress.ToString() + goal.progressTotal.ToString() + goal.visible.ToString();
		
		// Progress is recounted only while it is short of the total. Once the total is reached it
		// stays frozen, even if items later deactivate.
		if (goal.visible && goal.progress != goal.progressTotal && goal.items.Length > 0)
		{
			goal.progress = GetProgress(goal, out goal.progressTotal);
            
            // Only the HUD and desktop are told the goal is ready here. CompleteGoal runs from the
            // click in DrawGoal.
            if (canBeCompleted && goal.progress == goal.progressTotal)
            {
                hud.CompleteGoal(goal.name);
                desktop.SetNotification("goals");
            }
		}

        if (!goal.visible && goal.enabler && goal.enabler.activeInHierarchy)
        {
            goal.visible = true;
            hasGoalNotifications = true;
            desktop.SetNotification("goals");
            hud.NewGoal(goal.name);
        }

        string progress = goal.progress.ToString() + goal.progressTotal.ToString() + goal.visible.ToString();

        if (old != progress)
		{
			Debug.Log(goal.name + " goal saved");
			// The complete flag is not written here; only CompleteGoal saves it.
			sSaveSystem.SetInt("deliveryGoal_" + goal.name + "_progress", goal.progress);
			sSaveSystem.SetInt("deliveryGoal_" + goal.name + "_progressTotal", goal.progressTotal);
			sSaveSystem.SetBool("deliveryGoal_" + goal.name + "_visible", goal.visible);
        
            newGoalJustStarted = true;
        }
	}

	/// <summary>
	/// Counts active items. With useChildren, it counts the direct children of each listed item
	/// instead, and a destroyed item adds none. A destroyed entry still counts toward the total
	/// but never toward progress.
	/// </summary>
	private int GetProgress(Goal goal, out int total)
	{
		List<Transform> items = new List<Transform>(goal.items);
		
		if (goal.useChildren)
		{
			items = new List<Transform>();
			
			foreach (var g in goal.items)
			{
				if (g == null) continue;
				for (int i = 0; i < g.childCount; i++)
				{
					items.Add(g.GetChild(i));
				}
			}
		}

		int progress = 0;
		// For example, with useChildren and items holding 3 and 2 children, one of them inactive,
		// the total is 5 and the progress is 4.
		total = items.Count;
		
		foreach (var g in items)
		{
			if (g != null)
			{
				if (g.gameObject.activeInHierarchy)
				{
					progress += 1;
				}
			}
		}
		
		return progress;
	}
	
	private void CompleteGoal(Goal goal)
	{
		goal.complete = true;
		sSaveSystem.SetBool("deliveryGoal_" + goal.name + "_complete", goal.complete);
	}

    [System.Serializable]
    public class Goal
	{
        public string name;
		/// <summary>
		/// When it is not empty, this text replaces the "progress/total" label on large tiles.
		/// </summary>
		public string progressOverride;
		
        [TextArea(2,10)]
        public string description;

		[Space]
		public Vector2 icon;

		[Space]
        public bool visible = false;
        public bool complete = false;
		
		[Space]
        public GameObject enabler;
        
		[Space]
        public Transform[] items;
        public bool useChildren = false;

		[HideInInspector] public int progress;
		[HideInInspector] public int progressTotal;
	}
	
	public class Particle
	{
		public Vector2 p;
		public Vector2 v;

		public Particle(Vector2 pos)
		{
			this.p = pos;
			v = UnityEngine.Random.insideUnitCircle * 64f;
		}
	}
	
    public void FrameUpdate(DesktopDotExe.WindowView view)
    {
        M = view.M;
        R = view.R;
        this.view = view;
        
        // Font options are set each frame because the renderer's options carry over between calls.
        R.fontOptions.mono = false;
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
        
        var r = new Rect(view.position * 8, view.size * 8);
        r.position += new Vector2(8, 8);
        hoveredGoal = null;
        
        // These locals hide the fields. The side shelf gets visible incomplete side goals. The
        // complete shelf gets completed side goals followed by completed main goals.
        List<Goal> sideGoals = new ();
        List<Goal> completeGoals = new ();
        
        foreach (var goal in this.sideGoals)
        {
            if (goal.complete)
                completeGoals.Add(goal);
            else if (goal.visible)
                sideGoals.Add(goal);
        }

        foreach (var goal in goals)
        {
            if (goal.complete)
                completeGoals.Add(goal);
        }

        // Every press clears the selection first, and DrawGoal then reselects the goal under the
        // mouse, so pressing empty space deselects.
        if (M.mouseButtonDown)
        {
            selectedGoal = null;
        }
        
        DrawMainGoal(new Rect(r.x + 4, r.y + 4, 72, 72));

        /* Draw other Shelves */
        float y = r.y + 4;
        // The side shelf starts 80 pixels to the right of the main goal box. The complete shelf
        // starts below whichever is lower: the side shelf or the main box.
        y = Shelf("side goals", sideGoals, (r.x + 64) + 16, y + 4, r.width - 80 - 8);
        y = MathF.Max(y, (r.y + 64) + 16);
        Shelf("complete", completeGoals, r.x + 8, y, r.width - 16, true);


        // A hovered goal takes precedence over the selected one in the info panel.
        var shownGoal = selectedGoal;
        if (hoveredGoal != null)
        {
            shownGoal = hoveredGoal;
        }
        DrawGoalInfo(r, shownGoal);

        // The loop runs backward because DrawParticle removes particles that have fallen off
        // screen.
        for (int i = particles.Count - 1; i >= 0; i--)
        {
            DrawParticle(particles, particles[i]);
        }
    }

    private void DrawWidget(DesktopDotExe.Widget view)
    {
        M = view.M;
        R = view.R;

        // The widget box is 72 pixels square, placed one tile up and left of the widget's tile
        // position.
        var r = new Rect(view.position.x * 8 - 8, view.position.y * 8 - 8, 72, 72);

        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;

        selectedGoal = null;
        hoveredGoal = null;
        
        /* Draw selected goal */
        DrawMainGoal(r, true);

        Vector2 size = new (34, 27);
        // The info panel is 34 by 27 tiles, and its left edge is at tile 3.5 (20 minus 17, plus
        // 0.5).
        Vector2 tiles = new Vector2(20 - size.x / 2 + .5f, 3);
        
        DrawGoalInfo(new Rect(tiles * 8, size * 8),  hoveredGoal);
    }

    void DrawGoalInfo(Rect p, Goal g)
    {
        if (g != null)
        {
            // The panel is drawn on layer 4, and the caller's layer is restored afterward.
            var layer = R.lget();
            R.lset(0x4);
            float w = p.width / 8 - 2;
            
            // The box covers the bottom 8 tiles of the rectangle. The name row is 64 pixels above
            // the bottom and the description row 52.
            M.drawBox(p.x/8f, (p.y + p.height) / 8 - 8, w, 7);
            
            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
            R.fput(LocalizationDictionary.Translate(g.name), p.x + 8, p.y + p.height - 64, w * 8 - 8, 13);
            R.spr(8,8, p.x + 8, p.y + p.height - 64 + 8, 8, 8, false, w * 8 - 8, 48);
            R.fput(LocalizationDictionary.Translate(g.description), p.x + 8, p.y + p.height - 52, w * 8 - 8, 13, 0);
            
            R.lset(layer);
        }
    }

    Goal DrawMainGoal(Rect p, bool inWidget = false)
    {
        M.drawBox(p.x / 8f, p.y / 8f, p.width / 8 - 1, p.height / 8 - 1, true);
        R.fput(LocalizationDictionary.Translate("goal"), p.x + 8, p.y, 0, 13);
        
        
        Goal target = null;
        // The target is the first visible incomplete main goal. Only the widget falls back to side
        // goals.
        for(int i = 0; i < goals.Length; i++)
        {
            if (goals[i].visible && !goals[i].complete)
            {
                target = goals[i];
                break;
            }
        }

        if (target == null && inWidget)
        {
            for (int i = 0; i < sideGoals.Length; i++)
            {
                if (sideGoals[i].visible && !sideGoals[i].complete)
                {
                    target = sideGoals[i];
                    break;
                }
            }
        }

        if (target == null)
            return null;
        
        // The tile is centred in the box. In a 72-pixel box the tile of size 48 starts 12 pixels
        // in.
        DrawGoal(target, new Vector2(p.x + p.width / 2 - size / 2, p.y + p.height / 2 - size / 2), false, inWidget);

        return target;
    }

    float Shelf(string title, List<Goal> goals, float x, float y, float w, bool smallGoals = false)
    {
        // A row of 8-pixel shelf tiles spans the width, less about one tile.
        float max = w / 8f - 1f;
        for (int column = 0; column < max; column++)
        {
            R.spr(8, 0, x + column * 8, y, 8, 8);
        }
        
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
        R.fput(LocalizationDictionary.Translate(title), x + 8, y, 256, 12);

        var useSize = size;
        if (smallGoals)
            useSize = 32;
        
        for (int i = 0; i < goals.Count; i++)
        {
            // There are floor(w / useSize) columns. With w 200 and size 48 there are 4 columns, so
            // the fifth goal lands in column 0 of row 1.
            Vector2 pos = new Vector2((i % (int)(w / useSize)) * useSize, (i / (int)(w / useSize)) * useSize);
            pos += new Vector2(x, y + 8);
            DrawGoal(goals[i], pos, smallGoals);
        }
        
        // The return value is the y below the last row. With no goals, -1 divided by the column
        // count truncates to 0, so one empty row is still reserved.
        return y + 8 + ((goals.Count - 1) / (int)(w / useSize)) * useSize + useSize;
    }

    void DrawGoal(Goal goal, Vector2 p, bool smallGoal, bool inWidget = false)
    {
        var useSize = size;
        if (smallGoal)
            useSize = 32;

        // Small tiles are shifted 4 pixels left.
        if (smallGoal)
            p.x -= 4;
        
        M.drawBox(p.x / 8, p.y /8, useSize / 8-1, useSize / 8-1);
        
        if (selectedGoal == goal)
        {
            R.spr(192, 32, p.x + useSize / 2 - 16, p.y + useSize / 2 - (smallGoal ? 16 : 20), 32, 32);
        }
        
        R.spr(goal.icon.x, goal.icon.y, p.x + useSize / 2 - 8, p.y + useSize / 2 - (smallGoal ? 8 : 12), 16,16);
        
        int progress = goal.progress;
        int total = goal.progressTotal;
        float fraction = (float)progress / total;
        
        // The ready marker shows on goals at full progress that are not yet complete.
        if (goal.complete == false && fraction == 1)
        {
            R.spr(0, 128, p.x + useSize/2 + 8 - 4, p.y + useSize/2 - 12 - 4, 9, 9);
        }
        
        // The timer drops by the frame time for each goal drawn, stops at 0, and is reset to 1
        // whenever the program reports no drag.
        doubleClickTimer = Mathf.Max(doubleClickTimer -= Time.unscaledDeltaTime, 0);
        if (!M.drag) doubleClickTimer = 1;
        
        // The progress label appears only on large tiles with a total of at least 1.
        if (total >= 1 && smallGoal == false)
        {
            var s = progress.ToString() + "/" + total.ToString();
            if (goal.progressOverride != "")
                s = goal.progressOverride;

            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
            R.fput(s, p.x + useSize / 2, p.y + useSize/2 + 9, 0, 13);
        }
        
        if (M.MouseOver((int)p.x, (int)p.y, useSize, useSize))
        {
            M.mouseIcon = 128;
            
            if (M.mouseButton)
                M.mouseIcon = 160;
            
            hoveredGoal = goal;
            if (M.mouseButtonDown)
            {
                selectedGoal = goal;
            }

            // In the widget, a release either arms the timer when it is at 0, or clears it and
            // opens the goals window. Returning skips the completion check.
            if (M.mouseButtonUp & inWidget)
            {
                if (doubleClickTimer == 0)
                {
                    doubleClickTimer = 1;
                }
                else
                {
                    doubleClickTimer = 0;
                    desktop.OpenFile("goals");
                }
                
                return;
            }
            
            // Completing needs full progress, an incomplete goal and a release over the tile. It
            // plays the window sound and spawns 30 particles.
            if (M.mouseButtonUp && goal.complete == false && fraction == 1)
            {
                CompleteGoal(goal);
                view.PlaySound();
                for (int i = 0; i < 30; i++)
                {
                    particles.Add(new Particle(new Vector2(p.x + useSize/2 - 8, p.y + useSize/2 - 8 - 4)));
                }
                
            }
        }
    }
    
    /// <summary>
    /// Wraps words greedily into lines of at most w characters. Each finished line is prefixed with
    /// a newline, so "a bb ccc" with w 4 gives "\na bb\nccc". A word longer than w stays on a line
    /// of its own.
    /// </summary>
    public string FormatLine(string input, float w)
    {
        var lines = input.Split(" ");
        string result = "";
        
        string line = lines[0];
        for (int i = 1; i < lines.Length; i++)
        {
            if (line.Length + 1 + lines[i].Length <= w)
            {
                line += " " + lines[i];
            }
            else
            {
                result += "\n" + line;
                line = lines[i];
            }
        }

        result += "\n" + line;
        
        return result;
    }

    void DrawParticle(List<Particle> ps, Particle p)
    {
        // Gravity adds 128 pixels per second squared to y.
        p.v += new Vector2(0, 128) * Time.unscaledDeltaTime;
        
        p.p += p.v * Time.unscaledDeltaTime;
        
        // The four frames are the 4-pixel corners of the 8-pixel cell at (80, 112), cycled eight
        // times a second.
        var frame = (int)(Time.unscaledTime * 8) % 4;
        Vector2[] icons = {
            new Vector2(5 * 16, 7 * 16),new Vector2(5 * 16 + 4, 7 * 16),
            new Vector2(5 * 16, 7 * 16 + 4),new Vector2(5 * 16 + 4, 7 * 16 + 4)
        };
        
        R.spr(icons[frame].x, icons[frame].y, p.p.x - 4, p.p.y - 4, 4, 4, false, 8, 8);

        // A particle is removed once it falls 8 pixels below the renderer's height.
        if (p.p.y > R.height + 8)
        {
            ps.Remove(p);
        }
        
    }
}
