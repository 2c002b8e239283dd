// Stand-in for Unity's player loop: the host (start program, tests) steps frames by hand.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Runs frames: Start, FixedUpdate and physics, Update, coroutines and invokes, LateUpdate, end of frame, destroys.</summary>
    public static class EngineLoop
    {
        static float fixedAccumulator;

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        static List<MonoBehaviour> Running() => MonoBehaviour.all.Where(m => m.isEnabledNow && m.started && !m.destroyed && m.go.activeInHierarchy).ToList();

        static void Frame()
        {
            Time.Advance();
            InputSystem.InputHost.BeginFrame();
            SceneManagement.SceneManager.LoadPending();
            foreach (var m in MonoBehaviour.all.ToList())
                if (!m.started && m.isEnabledNow && !m.destroyed && m.go.activeInHierarchy) { m.started = true; Messages.Call(m, "Start"); }

            fixedAccumulator += Time.frameSeconds * Time.timeScale;
            while (Time.fixedDeltaTime > 0 && fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                foreach (var m in Running()) if (m.isEnabledNow) Messages.Call(m, "FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                RunCoroutines(c => c.WaitsForFixedUpdate);
                Time.inFixedStep = false;
            }

            foreach (var m in Running()) if (m.isEnabledNow && !m.destroyed) Messages.Call(m, "Update");
            foreach (var m in MonoBehaviour.all.ToList()) if (!m.destroyed && m.go.activeInHierarchy) m.RunInvokes();
            RunCoroutines(c => c.Ready());
            foreach (var m in Running()) if (m.isEnabledNow && !m.destroyed) Messages.Call(m, "LateUpdate");
            AudioSource.StepAll(Time.unscaledDeltaTime);
            RunCoroutines(c => c.WaitsForEndOfFrame);
            Object.RunPendingDestroys();
        }

        static void RunCoroutines(Func<Coroutine, bool> due)
        {
            foreach (var m in MonoBehaviour.all.ToList())
            {
                if (m.destroyed || !m.go.activeInHierarchy) continue;
                foreach (var c in m.coroutines.ToList()) if (!c.done && due(c)) c.Advance();
            }
        }

        /// <summary>Destroys every object and clears the stand-in's statics, so that a test starts clean.</summary>
        public static void Reset()
        {
            Object.ResetAll();
            MonoBehaviour.all.Clear();
            fixedAccumulator = 0f;
            Time.Reset();
            SceneManagement.SceneManager.Reset();
            PlayerPrefs.Reset();
            Application.quitRequested = false;
            InputSystem.InputHost.Reset();
            Physics.Reset();
            Random.Reset();
            AudioListener.ResetStatics();
            RenderSettings.ResetStatics();
        }
    }
}
