/*
 * Runs a loading-screen program that hosts one entry of programs. SetupProgram hands that object
 * the renderer and this program by SendMessage. Draw then has it draw into a 64 by 48 rectangle
 * centred on screen and frames the rectangle with a mask and a box. A coroutine keeps putting the
 * game back into pause whenever it is unpaused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class sLoadingScreen : ScreenProgram {
    int nextSceneIndex;
    public GameObject[] programs;
    public int currentProgram;

    void Start() {
        nextSceneIndex = InterSceneData.GetInt("LoadingNextSceneIndex", 0);

        // The first loop pass waits one real second before watching the pause state.
        StartCoroutine(StayPaused(true));

        SetupProgram();
    }

    void Update() {

    }

    public override void Setup() {

    }

    public override void Resume() {  

    }

    public override void Draw() {
        Rect p = new Rect(R.width / 2 - 32, R.height / 2 - 24, 64, 48);

        programs[currentProgram].SendMessage("DrawGame", p);

        DrawMask(p);
        drawBox(p.x / 8 - 1, p.y / 8 - 1, 9, 7);
    }

    void DrawMask(Rect p) {
        R.spr(8, 8, 0, 0, 8, 8, false, p.x, R.height); //1
        R.spr(8, 8, p.x + p.width, 0, 8, 8, false, R.width - (p.x + p.width), R.height); //2
        R.spr(8, 8, p.x, 0, 8, 8, false, p.width, p.y); //3
        R.spr(8, 8, p.x, p.y + p.height, 8, 8, false, p.width, R.height - (p.y + p.height)); //4
    }

    void SetupProgram() {
        programs[currentProgram].SendMessage("SetRenderer", R);
        programs[currentProgram].SendMessage("SetProgram", this);
    }

    IEnumerator StayPaused(bool delay) {
        if (delay) {
            yield return new WaitForSecondsRealtime(1);
        }

        // index holds the programIndex from the previous pass, so Resume(1) is called only when it
        // was 0 then and is still 0 now.
        float index = screenSystem.programIndex;
        while (true) {
            yield return new WaitUntil(() => !PauseSystem.paused);

            if (index == 0 && screenSystem.programIndex == 0) {
                screenSystem.Resume(1);
            }

            // After 0.11 real seconds unpaused, pause is switched back on; realtime waits keep
            // counting regardless of Time.timeScale.
            yield return new WaitForSecondsRealtime(0.11f);
            if (!PauseSystem.paused) {
                PauseSystem.pauseSystem.TogglePaused();
            }

            index = screenSystem.programIndex;
        }
    }
}
