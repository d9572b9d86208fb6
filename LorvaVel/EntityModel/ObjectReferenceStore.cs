/*
 * A List of DataObject that adds no members of its own.
 */
using System.Collections.Generic;

namespace LorvaVel.EntityModel
{
    public class ObjectReferenceStore : List<DataObject>
    {
    }
}
