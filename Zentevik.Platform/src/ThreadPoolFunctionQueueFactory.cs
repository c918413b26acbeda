/*
 * Default factory; each Create returns a new ThreadPoolFunctionQueue, overridable by subclasses.
 */
namespace Zentevik.Platform
{
    public class ThreadPoolFunctionQueueFactory
    {
        public virtual ThreadPoolFunctionQueue Create()
        {
            return new ThreadPoolFunctionQueue();
        }
    }
}
