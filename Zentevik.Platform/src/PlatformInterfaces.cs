using System;
using System.ComponentModel;
using System.ServiceModel.Channels;
using System.Threading;

namespace Zentevik.Platform
{
    /// <summary>
    /// A target whose handlers must run on its own synchronization context (a UI control).
    /// </summary>
    public interface ISafeSynchronizable
    {
        SynchronizationContext SynchronizationContext { get; }

        bool IsDisposed { get; }

        bool IsHandleCreated { get; }
    }

    /// <summary>
    /// Supplies localised names, descriptions, categories and types for properties shown through
    /// CustomPropertyDescriptor and CustomCategoryAttribute.
    /// </summary>
    public interface ILocalizable
    {
        string CustomizeDisplayName(string displayName);

        string GetDescription(string displayName);

        string GetDisplayCategoryName(string category);

        Type CustomizedPropertyType(PropertyDescriptor propertyDescriptor, string displayName);
    }

    /// <summary>
    /// Changes a binding, replacing the caller's reference where it needs a new one.
    /// </summary>
    public interface IBindingUpdate
    {
        void Update(ref Binding binding);
    }

    public interface ITimer
    {
        void Start();

        void Stop();

        void Rearm();

        bool IsRunning { get; }
    }

    public interface IWorker
    {
        void DoWork();

        void Cancel();
    }
}
