using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Observes faults so an unobserved exception is not rethrown when the task is finalized;
        /// returns the same task for chaining.
        /// </summary>
        public static Task SuppressFinalizerExceptions(this Task task)
        {
            task.ContinueWith(c =>
            {
                // observing the exception stops it being rethrown when the task is finalized
                var exception = c.Exception; 
                
            }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);

            return task;
        }

        /// <summary>
        /// Generic form of the same behaviour, keeping the Task&lt;T&gt; type for the caller.
        /// </summary>
        public static Task<T> SuppressFinalizerExceptions<T>(this Task<T> task)
        {
            task.ContinueWith(c =>
            {
                // observing the exception stops it being rethrown when the task is finalized
                var exception = c.Exception; 
                
            }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);

            return task;
        }
    }
}
