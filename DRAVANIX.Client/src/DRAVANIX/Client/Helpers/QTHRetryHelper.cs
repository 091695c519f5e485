/*
 * Retries a connection on a growing backoff schedule until a fixed deadline. The deadline is taken
 * from the constructor's minute count at construction time. Each StartRetry call takes the next
 * delay from the queue, shortens it to land 5 s past the deadline when less time is left, and arms
 * a one-shot timer that calls the connect delegate. A second one-shot timer, started with the
 * first retry, calls the stop delegate with true when the deadline passes. StopRetryTimer stops
 * both timers and clears IsRunning.
 */
using System;
using System.Timers;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DRAVANIX.Client.Helpers
{
    public class QTHRetryHelper
    {
        System.Timers.Timer retryTimer;
        System.Timers.Timer retryStopTimer;
        int timeToRetryMins;
        Func<Task> methodToInvokeConnection;
        Func<bool, Task> methodToStopConnection;
        DateTime MaxRetyDt;

        /// <summary>
        /// Delays are in seconds and consumed in order. Dequeue throws once the queue is empty, so
        /// StartRetry can be called at most fifteen times per instance.
        /// </summary>
        private Queue<int> intervalsToRetry = new Queue<int>(new List<int> { 3, 3, 3, 10, 10, 10, 30, 30, 30, 60, 60, 60, 600, 600, 600 });//we setup 15 times of retry totally
        private bool isDoingRetry = false;

        public QTHRetryHelper(Func<Task> methodToInvokeConnection, Func<bool, Task> methodToStopConnection, int timeToRetryMins)
        {
            this.methodToInvokeConnection = methodToInvokeConnection;
            this.methodToStopConnection = methodToStopConnection;
            this.timeToRetryMins = timeToRetryMins;

            retryStopTimer = new System.Timers.Timer();
            // For example, 5 minutes becomes 300000 ms. This timer and MaxRetyDt express the same
            // deadline.
            retryStopTimer.Interval = timeToRetryMins * 60 * 1000; //convert to milliseconds;
            retryStopTimer.Elapsed += RetryStopTimer_Elapsed;
            retryStopTimer.AutoReset = false;

            DateTime now = DateTime.Now;
            var min = new TimeSpan(0, 0, timeToRetryMins, 0);
            MaxRetyDt = now.Add(min);
        }

        public void StartRetry()
        {
            int interval = intervalsToRetry.Dequeue();

            //work out seconds left until after max tryagain time.
            DateTime now = DateTime.Now;
            // Time left until the deadline, truncated to whole seconds.
            int seconds = (int)MaxRetyDt.Subtract(now).TotalSeconds;

            // For example, with 20 s left and a queued 30 s delay, the retry fires after 25 s,
            // just after the stop timer has called the stop delegate.
            if (seconds < interval)
                interval = seconds + 5;//5 seconds after max time

            // A new one-shot timer is made for every attempt, because RetryTimer_Elapsed closes
            // the previous one.
            retryTimer = new System.Timers.Timer();
            retryTimer.Interval = interval * 1000; //convert to milliseconds
            retryTimer.Elapsed += RetryTimer_Elapsed;
            retryTimer.AutoReset = false;

            retryStopTimer.Start();
            retryTimer.Start();
            isDoingRetry = true;
        }

        public void StopRetryTimer()
        {
            StopAllTimers();
            isDoingRetry = false;
        }

        /// <summary>
        /// Stop the retry process cos we have ran out of time.
        /// </summary>
        private void RetryStopTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The returned task is not awaited, so the timers are stopped while the stop delegate
            // may still be running. isDoingRetry stays true until StopRetryTimer is called.
            methodToStopConnection(true);
            StopAllTimers();
        }

        /// <summary>
        /// Retry Connection.
        /// </summary>
        private async void RetryTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            retryTimer.Stop();
            retryTimer.Close();
            // Runs on a timer pool thread as async void. Whether another attempt is scheduled
            // depends on the delegate calling StartRetry again.
            await methodToInvokeConnection();
        }

        public bool IsRunning
        {
            get
            {
                return isDoingRetry;
            }
        }

        private void StopAllTimers()
        {
            if (retryTimer != null)
            {
                retryTimer.Stop();
                retryTimer.Close();
            }

            if (retryStopTimer != null)
            {
                retryStopTimer.Stop();
                retryStopTimer.Close();
            }
        }
    }
}
