using System.Collections.Generic;

namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Dynamic resource engine interface.
  /// </summary>
  /// <seealso cref="IHasResources"/>
  public interface IDynamicResource
  {
    /// <summary>
    /// Retrieve a dictionary object of resources .
    /// </summary>
    /// <param name="objects">The objects to retrieve the resource from.</param>
    /// <returns>The resources</returns>
    IDictionary<int, string[]> Retrieve(Context context, params IDynamicResource[] objects);

    /// <summary>
    /// Gets the Id of the dynamic resource.
    /// </summary>
    int ResourceId { get; }
  }
}
