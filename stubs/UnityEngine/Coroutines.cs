// Stand-in for the Unity engine: coroutine handles and yield instructions (the frame loop in Engine.cs runs them).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Coroutine carries one running routine's state for the frame loop, and AsyncOperation.Finish
    /// calls its completed handlers once and then wakes what waits on it through
    /// Engine.ResumeWaiters.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;          // what the top routine yielded last
        internal int readyFrame;          // a plain yield resumes no earlier than this frame
        internal double resumeAt;         // WaitForSeconds: scaled time to resume at
        internal bool done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }

        public override void Reset() { until = -1f; }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    // A background operation (scene load/unload, asset unload); the frame loop finishes it.
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal float progressValue;
        bool allow = true;

        public bool isDone { get { return done; } }
        public float progress { get { return done ? 1f : progressValue; } }
        public int priority { get; set; }

        public bool allowSceneActivation
        {
            get { return allow; }
            set { allow = value; }
        }

        public event Action<AsyncOperation> completed
        {
            add { if (done) value(this); else onCompleted += value; }
            remove { onCompleted -= value; }
        }

        Action<AsyncOperation> onCompleted;

        internal void Finish()
        {
            if (done) return;
            done = true;
            var handlers = onCompleted;
            onCompleted = null;
            if (handlers != null) handlers(this);
            Engine.ResumeWaiters(this);
        }
    }
}
