namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Represents an object that provides a dynamic resource engine.
  /// </summary>
  /// <seealso cref="IDynamicResource"/>
  public interface IHasResources
  {
    /// <summary>
    /// Gets the dynamic resource engine.
    /// </summary>
    IDynamicResource ResourceEngine { get; }
  }
}
