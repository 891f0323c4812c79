namespace AndResistanceWasFutile.Components
{
    /// <summary>
    /// Marker for every piece of entity data kept by the ComponentManager.
    /// </summary>
    public interface IComponent
    {
    }
}
