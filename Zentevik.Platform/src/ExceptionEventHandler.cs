using System;

namespace Zentevik.Platform
{
    /// <summary>
    /// Receives the exception a handler run through MyThread.DoTask has thrown.
    /// </summary>
    public delegate void ExceptionEventHandler(Exception ex);

    /// <summary>
    /// Receives the exception together with the argument the handler was given.
    /// </summary>
    public delegate void ExceptionEventHandler<in T1>(Exception ex, T1 obj1);
}
