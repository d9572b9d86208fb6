/*
 * Carries one flag to AfterOperation handlers: whether the operation registered or unregistered
 * any object.
 */
namespace Daltavo.VisualStudio.ComponentModel
{
	internal class AfterOperationEventArgs
	{
		public readonly bool ObjectRegisterModified;

		public AfterOperationEventArgs(bool objectRegisterModified)
		{
			ObjectRegisterModified = objectRegisterModified;
		}
	}
}
