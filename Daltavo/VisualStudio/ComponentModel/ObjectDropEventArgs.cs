/*
 * Holds the dropped objects as a read-only copy taken at construction, so later changes to the
 * source sequence do not show through.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Daltavo.VisualStudio.ComponentModel
{
	internal class ObjectDropEventArgs
	{
		private readonly ReadOnlyCollection<object> objects;
		public ReadOnlyCollection<object> Objects
		{
			get { return objects; }
		}

		public ObjectDropEventArgs(IEnumerable<object> objects)
		{
			List<object> lst = new List<object>(objects);
			this.objects = lst.AsReadOnly();
		}
	}
}
