namespace Zentevik.iX.DependencyInjection
{
    /// <summary>
    /// Marks a class that the <see cref="ComponentResolver"/> can register and resolve as an Application scope object.
    /// </summary>
    public interface IComponentResolvable
    {
    }
}
