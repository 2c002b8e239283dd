// Stand-in for Unity's coroutines and yield instructions (UnityEngine core module).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of the objects a coroutine may yield.</summary>
    public class YieldInstruction { }

    /// <summary>Resumes after the given scaled time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Resumes after the given unscaled time.</summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    /// <summary>Resumes at the end of the frame.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Resumes after the next physics step.</summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>Resumes once the predicate is true.</summary>
    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    /// <summary>Resumes once the predicate is false.</summary>
    public sealed class WaitWhile : YieldInstruction
    {
        internal readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
    }

    /// <summary>A running coroutine: a stack of enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingFor;
        float resumeAt;
        int yieldedFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal bool Runs(IEnumerator routine) => stack.Contains(routine);
        internal void Stop() { done = true; owner.coroutines.Remove(this); }
        internal bool WaitsForEndOfFrame => waitingFor is WaitForEndOfFrame;
        internal bool WaitsForFixedUpdate => waitingFor is WaitForFixedUpdate;

        /// <summary>True when what it waits for is over (in the frame's coroutine pass).</summary>
        internal bool Ready()
        {
            if (done) return false;
            switch (waitingFor)
            {
                case null: return Time.frameCount > yieldedFrame;
                case WaitForSeconds _: return Time.time >= resumeAt && Time.frameCount > yieldedFrame;
                case WaitForSecondsRealtime _: return Time.unscaledTime >= resumeAt && Time.frameCount > yieldedFrame;
                case WaitUntil w: return w.predicate();
                case WaitWhile w: return !w.predicate();
                case Coroutine c: return c.done;
                default: return false;
            }
        }

        /// <summary>Runs the coroutine up to its next yield.</summary>
        internal void Advance()
        {
            while (!done)
            {
                if (stack.Count == 0) { Stop(); return; }
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is Coroutine)) { stack.Push(nested); continue; }
                waitingFor = y;
                yieldedFrame = Time.frameCount;
                if (y is WaitForSeconds ws) resumeAt = Time.time + ws.seconds;
                if (y is WaitForSecondsRealtime wr) resumeAt = Time.unscaledTime + wr.seconds;
                return;
            }
        }
    }

    /// <summary>A yield instruction of the game's own, as an enumerator that waits while keepWaiting.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
}
