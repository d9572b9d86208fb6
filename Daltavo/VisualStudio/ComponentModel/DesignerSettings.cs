/*
 * Event delegates and option enums shared by the component model designer code.
 */
namespace Daltavo.VisualStudio.ComponentModel
{
    internal delegate void AfterOperationEventHandler(object sender, AfterOperationEventArgs args);

    internal delegate void ComponentModelEditorShowObjectPropertiesEventHandler(object sender,
			ComponentModelEditorShowObjectPropertiesEventArgs args);

	internal enum DefaultableYesNo
	{
		Default = 0, Yes = 1, No = 2
	}

    /// <summary>
    /// Each value is one bit, so AllowDelete | AllowShift is 5; no member names 0, the value of an
    /// empty set.
    /// </summary>
    [System.Flags]
    internal enum ItemEntityOptions
    {
        AllowDelete = 0x01,
        Draggable = 0x02,
        AllowShift = 0x04
    }

    internal delegate void ObjectDropEventHandler(object sender, ObjectDropEventArgs args);
    internal enum ResourceType
    {
        Default = 0,
        Embedded = 1,
        Dynamic = 2
    }
}
