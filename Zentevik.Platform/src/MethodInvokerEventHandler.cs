namespace Zentevik.Platform
{
    /// <summary>
    /// Handlers that MethodHelper, MyThread and ThreadHelper run with up to five arguments.
    /// </summary>
    public delegate void MethodInvokerEventHandler();

    public delegate void MethodInvokerEventHandler<in T1>(T1 obj1);

    public delegate void MethodInvokerEventHandler<in T1, in T2>(T1 obj1, T2 obj2);

    public delegate void MethodInvokerEventHandler<in T1, in T2, in T3>(T1 obj1, T2 obj2, T3 obj3);

    public delegate void MethodInvokerEventHandler<in T1, in T2, in T3, in T4>(T1 obj1, T2 obj2, T3 obj3, T4 obj4);

    public delegate void MethodInvokerEventHandler<in T1, in T2, in T3, in T4, in T5>(T1 obj1, T2 obj2, T3 obj3, T4 obj4, T5 obj5);
}
