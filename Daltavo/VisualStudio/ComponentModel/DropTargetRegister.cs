/*
 * Hooks drag events on any number of WinForms controls and turns a drop of an EntityDragContainer
 * into one ObjectDrop event carrying the dropped items. Register subscribes the three handlers and
 * records the control; Unregister undoes both, and Dispose unregisters every recorded control.
 * Drag-enter accepts only data holding an EntityDragContainer, offering Move, and drag-over
 * selects the tree node under the pointer so the user sees where the drop lands.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Daltavo.Util;
using Daltavo.VisualStudio.ComponentModel;
using Daltavo.VisualStudio.SchemaModel;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel
{
	internal class DropTargetRegister : IDisposable
	{
		public event ObjectDropEventHandler ObjectDrop;

		/// <summary>
		/// Controls currently hooked, kept so Dispose can detach every handler.
		/// </summary>
		readonly List<Control> controls = new List<Control>();

		#region Public Methods

		/// <summary>
		/// Registering a control twice attaches each handler twice and lists it twice; each
		/// Unregister call removes one of each.
		/// </summary>
		public void Register(Control control)
		{
			control.DragEnter += ControlDragEnter;
			control.DragDrop += ControlDragDrop;
			control.DragOver += ControlDragOver;

			controls.Add(control);
		}

		public void Unregister(Control control)
		{
			control.DragEnter -= ControlDragEnter;
			control.DragDrop -= ControlDragDrop;
			control.DragOver -= ControlDragOver;

			controls.Remove(control);
		}

		#endregion

		#region Private Methods

		private void ControlDragDrop(object sender, DragEventArgs e)
		{
			// Drops carrying any other data type are ignored and raise no event.
			EntityDragContainer container = GetContainer(e.Data);

			if (container != null)
			{
				((Control)sender).Focus();

				List<object> objects = new List<object>();
				// The items are copied out so handlers get a snapshot rather than the live
				// container.
				foreach (object obj in container)
				{
					objects.Add(obj);
				}

				{
					ObjectDropEventArgs eventArgs = new ObjectDropEventArgs(objects);

					if (this.ObjectDrop != null)
					{
						this.ObjectDrop(this, eventArgs);
					}
				}
			}
		}

		private void ControlDragEnter(object sender, DragEventArgs e)
		{
			EntityDragContainer container = GetContainer(e.Data);

			// Without an EntityDragContainer, e.Effect is left unchanged.
			if (container != null)
			{
				e.Effect = DragDropEffects.Move;
				Control control = sender as Control;
				if (control != null)
				{
					control.Focus();
				}
			}
		}

		void ControlDragOver(object sender, DragEventArgs e)
		{
			Control treeHost = sender as Control;
			if (treeHost != null)
			{
				// e.X and e.Y are in screen coordinates, so they are converted for the host and
				// again for the child. GetChildAtPoint only looks at the host's direct children;
				// a tree registered itself is its own child.
				Point p = new Point(e.X, e.Y);
				Point p2 = treeHost.PointToClient(p);
				Control child = treeHost as TreeView ?? treeHost.GetChildAtPoint(p2);
				if (child != null)
				{
					Point p3 = child.PointToClient(p);
					TreeView tree = child as TreeView;
					if (tree != null)
					{
						TreeNode node = tree.GetNodeAt(p3);
						if (node != null)
						{
							tree.SelectedNode = node;
						}
					}
				}
			}
		}

		private static EntityDragContainer GetContainer(IDataObject obj)
		{
			return obj.GetData(typeof(EntityDragContainer)) as EntityDragContainer;
		}

		#endregion

		public void Dispose()
		{
			// Unregister removes controls[0] on each pass, so the loop ends once every entry is
			// gone.
			while (controls.Count > 0)
			{
				Unregister(controls[0]);
			}
		}
	}
}
