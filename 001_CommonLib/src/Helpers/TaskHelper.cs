namespace CommonLib.Helpers
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Helper methods for Task
    /// </summary>
    public static class TaskHelper
    {
        /// <summary>
        /// Try do task functions with seconds limit
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="func">Callback function</param>
        /// <param name="secondsLimit">Seconds limit</param>
        /// <param name="defaultValue">Return default value by timeout</param>
        /// <returns></returns>
        public static T LimitedTaskOrDefault<T>(Func<T> func, int secondsLimit, T defaultValue)
        {
            var canceller = new CancellationTokenSource();
            var task = Task
                .Factory
                .StartNew(() => func(), canceller.Token);

            if (Task.WaitAny(Task.Delay(secondsLimit * 1000), task) == 0)
            {
                canceller.Cancel();
                canceller.Dispose();
                return defaultValue;
            }

            canceller.Dispose();
            return task.Result;
        }
    }
}
