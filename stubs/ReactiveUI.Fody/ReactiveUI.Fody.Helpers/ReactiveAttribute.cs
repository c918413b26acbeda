// Stand-in for ReactiveUI.Fody.Helpers.ReactiveAttribute of the ReactiveUI.Fody package (not served).
// The in-solution weaver (stubs/ReactiveUI.Fody/ReactiveUI.Fody) turns the setter of a marked
// auto-property into this.RaiseAndSetIfChanged(ref backingField, value, nameof(Property)).
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>
    /// Marks an auto-property of a ReactiveObject whose setter raises PropertyChanging/PropertyChanged.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
