// Stand-in for ReactiveUI.Fody.Helpers.ObservableAsPropertyAttribute of the ReactiveUI.Fody package
// (not served). The in-solution weaver (stubs/ReactiveUI.Fody/ReactiveUI.Fody) gives a marked
// get-only auto-property an ObservableAsPropertyHelper field, which ToPropertyEx fills, and makes the
// getter return that helper's Value.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>
    /// Marks a get-only auto-property of a ReactiveObject whose value comes from ToPropertyEx.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ObservableAsPropertyAttribute : Attribute
    {
    }
}
