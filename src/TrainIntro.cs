/*
 * Runs the intro scene. Start finds the screen system, day-night cycle and passing train, and
 * starts a watcher that loads nextSceneIndex as the train nears the end of its run. One frame
 * later it resets the save, flags a fresh start and destroys any InterSceneData. FrameUpdate only
 * presents the renderer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrainIntro : MonoBehaviour, IMiniRenderable
{
    ScreenSystem screenSystem;
    sDayNightCycle dayNightCycle;
    public int nextSceneIndex;

    IEnumerator Start()
    {
        screenSystem = FindObjectOfType<ScreenSystem>();
        dayNightCycle = FindObjectOfType<sDayNightCycle>();
        trainPass = FindObjectOfType<TrainPass>();

        StartCoroutine(LoadNextScene());

        yield return null;


        sSaveSystem.ResetSaveData();
        sSaveSystem.SetInt("deliveryStartGame",1);

        InterSceneData data = FindObjectOfType<InterSceneData>();
        if(data)
            Destroy(data.gameObject);

    }

    MiniRenderer R;
    public void Init(MiniRenderer R)
    {
        this.R = R;
    }
    TrainPass trainPass;

    public void FrameUpdate()
    {
        R.Display();
    }

    void Update()
    {
    }

    /// <summary>
    /// Measures straight-line distance from the train's start position every frame. It loads once
    /// that distance reaches end minus 30, so an end of 200 triggers at 170; until then it keeps
    /// waiting.
    /// </summary>
    IEnumerator LoadNextScene()
    {
        float dist = Vector3.Distance(trainPass.startPosition,trainPass.transform.position);
        while(dist < trainPass.end - 30)
        {
            dist = Vector3.Distance(trainPass.startPosition,trainPass.transform.position);
            yield return null;

        }

        SceneTransition.LoadScene(nextSceneIndex);
    }

    /// <summary>
    /// Takes the absolute value of the cents so negative amounts read cleanly: -3.5 gives whole -3
    /// and cents -50, which becomes 50, so the text is "$-3.50".
    /// </summary>
    string ToMoney(float n)
    {
        float whole = (int)n;
        string dec = Mathf.Abs(((int)(n*100)%100))+"";
        if(dec.Length <2)
            dec = "0"+dec;
        return "$"+whole + "."+dec;
    }

    /// <summary>
    /// Treats the cycle time as a fraction of a day. For 0.5625, 13.5 hours gives hour 1, padded to
    /// "01", and 30 minutes, so the result is 01:30 with PM on the next line; hour 0 of either half
    /// is shown as 12.
    /// </summary>
    string GetTime()
    {
        float n = dayNightCycle.time;
        float time = n * 24;
        float decTime = ((time)-(int)(time))*60;
        string whole = ((int)(((time)%12))) + "";
        if(whole.Length < 2)
            whole = "0"+whole;
        if(whole == "00")//12 am or 12 pm
            whole = "12";
        string dec = ((int)decTime) + "";
        if(dec.Length < 2)
            dec = "0" + dec;


        return whole + ":" + dec +"\n"+(n < 0.5f ? "AM" : "PM   ");
    }
    /// <summary>
    /// Draws an 8x8 icon with five bars stacked 6 px apart above it.
    /// </summary>
    void EnergyDisplay(Vector2 offset)
    {
        Vector2 pos = new Vector2(71,(R.height/2) + 41)+offset;

        R.spr(192,40,pos.x,pos.y,8,8);
        float numBars = 5;
        for(int i = 0; i < numBars ; i++)
        {
            if(numBars-i < 0.5f)
            {
                if(Time.time % 1 > 0.5f)
                    return;
            }
            R.spr(192,32,pos.x,pos.y-((i+1)*6),8,8);
        }
    }
    /// <summary>
    /// The same re-pause loop as the title screen's: it re-pauses 0.11 seconds of real time after
    /// any unpause and returns to program 1 if program 0 stayed active.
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
}
