/*
 * Runs an async operation again and again until it succeeds or the attempt limit is reached,
 * waiting a fixed delay between attempts. Both overloads share the same loop, and one of them
 * returns the operation's result.
 */
using IxreVex.Client.CloudDriveLibrary.Interfaces;

namespace IxreVex.Client.CloudDriveLibrary.Services
{
    public class RetryService : IRetryService
    {
        private readonly int _maxRetries;
        private readonly int _waitTimeMilliseconds;

        /// <summary>
        /// maxRetries counts total attempts, not extra ones. With the defaults 5 and 500, each of
        /// the first four failures is followed by a 500 ms wait and the fifth failure propagates,
        /// for about two seconds of waiting in all.
        /// </summary>
        public RetryService(int maxRetries = 5, int waitTimeMilliseconds = 500)
        {
            if (maxRetries < 1)
            {
                throw new ArgumentException("Max retries must be at least 1.", nameof(maxRetries));
            }

            if (waitTimeMilliseconds < 0)
            {
                throw new ArgumentException("Wait time must be non-negative.", nameof(waitTimeMilliseconds));
            }
            
            _maxRetries = maxRetries;
            _waitTimeMilliseconds = waitTimeMilliseconds;
        }

        public async Task<T> ExecuteAsync<T>(Func<Task<T>> operation)
        {
            if (operation == null)
            {
                throw new ArgumentNullException(nameof(operation));
            }

            var attempt = 0;

            while (true)
            {
                try
                {
                    // The filter leaves the exception uncaught once attempt reaches _maxRetries -
                    // 1, so the final exception reaches the caller unchanged. With maxRetries 1,
                    // the first failure propagates with no delay.
                    return await operation();
                }
                catch(Exception) when (attempt < _maxRetries - 1)
                {
                    attempt++;
                    await Task.Delay(_waitTimeMilliseconds);
                }
            }
        }

        public async Task ExecuteAsync(Func<Task> operation)
        {
            if (operation == null)
            {
                throw new ArgumentNullException(nameof(operation));
            }

            var attempt = 0;

            while (true)
            {
                try
                {
                    await operation();
                    return;
                }
                catch (Exception) when (attempt < _maxRetries - 1)
                {
                    attempt++;
                    await Task.Delay(_waitTimeMilliseconds);
                }
            }
        }
    }
}
