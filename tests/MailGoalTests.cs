/*
 * Drives the desktop screen rig through mail delivery and goal tracking. In the mail test,
 * activating trigger objects makes MailManager deliver one letter per check, notify through the
 * HUD and save a count per letter, and the player reorders and opens letters with the mouse. In
 * the goal test, a JobsCompleteGoal feeds a goal, an enabler reveals a side goal, GiveGoal reveals
 * another, and the finished goal is claimed from the window, with widget text, window text and
 * saved keys all checked. Both tests end by asserting that no errors were logged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using FileType = DesktopDotExe.FileType;

/// <summary>Mail arriving on the computer, and goals tracked, shown and claimed.</summary>
public class MailGoalTests : ScreenRig
{
    [Fact]
    public void MailArrivesWhenTriggeredNotifiesIsSavedAndOpensInTheMailWindow()
    {
        Make<sSaveSystem>("Save", s => s.saveName = "File1");
        // MailManager.instance is static, and clearing it keeps a manager left over from another
        // test out of the way.
        MailManager.instance = null;
        var hud = Hud(Sky(0, 0.25f, -10));
        MailDisplay display = null;
        var desktop = Desktop(new List<DesktopDotExe.File> { Icon("trash", FileType.folder, 0, 0), Icon("mail", FileType.exe, 1, 0, "listener_Mail") },
            d => display = Child<MailDisplay>(d, "Mail"));
        desktop.drag = true;
        var triggers = new[] { new GameObject("a"), new GameObject("b") };
        Make<MailManager>("Mail", m =>
        {
            m.mail = new List<MailManager.Mail>
            {
                new MailManager.Mail { name = "a", text = "hello a", activation = triggers[0] },
                new MailManager.Mail { name = "b", text = "hello b", activation = triggers[1] },
            };
            // The triggers start inactive so nothing arrives on the first step, and activating
            // them afterwards makes both letters due.
            foreach (var t in triggers) t.SetActive(false);
        });
        EngineLoop.Step();
        foreach (var t in triggers) t.SetActive(true);
        // One mail per check, every 3 seconds of play.
        EngineLoop.Step(190);
        // After 190 steps only letter a has arrived, and 180 more steps bring b, one letter per
        // check.
        Assert.Equal(new[] { "a" }, display.files.ConvertAll(f => f.name));
        Assert.Equal(hud.notificationSFX, hud.audioSource.lastOneShot);
        // files[1] is the mail icon, which is flagged when a letter arrives.
        Assert.True(desktop.files[1].notification);
        EngineLoop.Step(180);
        Assert.Equal(2, display.files.Count);

        Open(desktop);
        OpenFile(desktop, "mail");
        // Opening the mail window sets the read count for a to 1, and reading the letter later
        // raises it to 2.
        Assert.Equal(1, sSaveSystem.GetInt("deliveryMaila"));
        // Drag the first letter away: dropped letters go last.
        Point(67, 40);
        InputHost.Press("<Mouse>/leftButton");
        EngineLoop.Step();
        // Moving the pointer far off over 10 held steps drags the letter out of its slot before
        // the release drops it.
        Point(250, 150);
        EngineLoop.Step(10);
        InputHost.Release("<Mouse>/leftButton");
        EngineLoop.Step();
        Assert.Equal(new[] { "b", "a" }, display.files.ConvertAll(f => f.name));

        // A double click opens the envelope, another the letter.
        for (int i = 0; i < 4; i++)
            Click(131, 40);
        Point(300, 230);
        EngineLoop.Step(60);
        Assert.Equal("hello a", TextAt(desktop.R, 48, 43));
        Assert.Equal(2, sSaveSystem.GetInt("deliveryMaila"));

        // Back closes the letter but keeps the mail window open.
        Tap("<Keyboard>/backspace");
        EngineLoop.Step(60);
        // An empty text where the letter was, with "mail" still in the title row, shows that only
        // the letter closed.
        Assert.Equal(("", "mail"), (TextAt(desktop.R, 48, 43), TextAt(desktop.R, 32, 19)));
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    [Fact]
    public void GoalsTrackJobsNotifyShowInWidgetAndWindowAndAreClaimed()
    {
        Make<sSaveSystem>("Save", s => s.saveName = "File1");
        var hud = Hud(Sky(0, 0.25f, -10));
        // A total of 2 becomes the goal's progressTotal of 2 once the goal has polled it.
        var jobs = Make<JobsCompleteGoal>("Jobs", j => j.total = 2);
        var enabler = new GameObject("Side enabler");
        enabler.SetActive(false);
        sGoals goals = null;
        var desktop = Desktop(new List<DesktopDotExe.File> { Icon("trash", FileType.folder, 0, 0), Icon("goals", FileType.exe, 1, 0, "listener_Goals") },
            d => goals = Child<sGoals>(d, "Goals", g =>
            {
                g.goals = new[]
                {
                    new sGoals.Goal { name = "jobs", description = "do two", visible = true, items = new[] { jobs.transform }, useChildren = true, progressOverride = "" },
                    new sGoals.Goal { name = "later", items = new Transform[0], progressOverride = "" },
                };
                // The side goal stays hidden until its enabler object becomes active.
                g.sideGoals = new[] { new sGoals.Goal { name = "side", enabler = enabler, items = new Transform[0], progressOverride = "" } };
            }));
        // The widget calls DrawWidget on the goals object to draw into the 8 by 8 area at (30, 2).
        desktop.widgets.Add(new DesktopDotExe.Widget { position = new Vector2(30, 2), size = new Vector2(8, 8), listener = goals.gameObject, callback = "DrawWidget" });
        EngineLoop.Step();

        // JobsCompleteGoal shows one child per delivered package; the goal counts them.
        hud.packagesDelivered = 1;
        // The 240 steps let the goal pick up one of two delivered packages and save the total
        // under deliveryGoal_jobs_progressTotal.
        EngineLoop.Step(240);
        Assert.Equal((1, 2), (goals.goals[0].progress, goals.goals[0].progressTotal));
        Assert.Equal(2, sSaveSystem.GetInt("deliveryGoal_jobs_progressTotal"));
        enabler.SetActive(true);
        EngineLoop.Step(120);
        Assert.True(goals.sideGoals[0].visible);
        Assert.Equal(hud.notificationSFX, hud.audioSource.lastOneShot);
        Assert.True(desktop.files[1].notification);

        // GiveGoal reveals and selects its goal, then goes.
        var give = Make<GiveGoal>("Give", g => g.goalIndex = 1);
        EngineLoop.Step(2);
        Assert.True(goals.goals[1].visible);
        // Assert.False on the Unity object shows that GiveGoal destroyed itself.
        Assert.False(give);

        hud.packagesDelivered = 2;
        EngineLoop.Step(120);
        Open(desktop);
        Point(300, 230);
        EngineLoop.Step();
        // With both packages delivered, the widget reads "goal" and the progress 2/2.
        Assert.Equal(("goal", "2/2"), (TextAt(desktop.R, 240, 11), TextAt(desktop.R, 256, 56)));

        OpenFile(desktop, "goals");
        Assert.Equal("2/2", TextAt(desktop.R, 60, 76));
        // Clicking the finished goal's row claims it, which sets complete and saves
        // deliveryGoal_jobs_complete.
        Click(72, 64);
        Assert.True(goals.goals[0].complete);
        Assert.True(sSaveSystem.GetBool("deliveryGoal_jobs_complete"));
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }
}
