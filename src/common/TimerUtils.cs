using System;
using System.Collections.Generic;
using UnityEngine;

namespace common
{
    /// <summary>
    /// Countdown timers, ticked once a frame on the main loop by the instance's own GameObject.
    /// </summary>
    public class TimerUtils : MonoBehaviour
    {
        class Timer
        {
            public double seconds;
            public double elapsed;
            public double nextUpdate;
            public float interval;
            public Action onComplete;
            public Action<float> onUpdate;
        }

        static TimerUtils instance;
        readonly Dictionary<int, Timer> timers = new Dictionary<int, Timer>();
        int lastId;

        public static TimerUtils getInstance()
        {
            if (instance == null)
            {
                instance = new GameObject("TimerUtils").AddComponent<TimerUtils>();
            }
            return instance;
        }

        /// <summary>
        /// Calls onUpdate with the remaining seconds first after delay seconds, then every interval seconds, and
        /// onComplete once when the countdown reaches zero; then the timer is gone. Returns its id, above 0.
        /// </summary>
        public int setCountdown(int seconds, Action onComplete, Action<float> onUpdate, float interval, float delay)
        {
            timers.Add(++lastId, new Timer { seconds = seconds, nextUpdate = delay, interval = interval, onComplete = onComplete, onUpdate = onUpdate });
            return lastId;
        }

        public void removeTimer(int id)
        {
            timers.Remove(id);
        }

        void Update()
        {
            foreach (KeyValuePair<int, Timer> pair in new List<KeyValuePair<int, Timer>>(timers))
            {
                Timer timer = pair.Value;
                if (!timers.ContainsKey(pair.Key))
                {
                    continue;
                }
                timer.elapsed += Time.deltaTime;
                if (timer.elapsed >= timer.nextUpdate && timer.elapsed < timer.seconds)
                {
                    timer.nextUpdate += timer.interval;
                    timer.onUpdate?.Invoke((float)(timer.seconds - timer.elapsed));
                }
                if (timer.elapsed >= timer.seconds)
                {
                    timers.Remove(pair.Key);
                    timer.onComplete?.Invoke();
                }
            }
        }
    }
}
