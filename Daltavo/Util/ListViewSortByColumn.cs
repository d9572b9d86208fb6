/*
 * Sorts a ListView by the text of whichever column header was last clicked. It installs itself as
 * the view's item sorter and re-sorts on every click, and sorting starts on the first column when
 * any columns exist.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections;

namespace Daltavo.Util
{
	class ListViewSortByColumn : IComparer
	{
		readonly ListView listView;
		int currentColumn = -1;

		public ListViewSortByColumn(ListView listView)
		{
			this.listView = listView;
			// serve as IComparer
			this.listView.ListViewItemSorter = this;
			this.listView.ColumnClick += new ColumnClickEventHandler(ColumnClick);
			// default
			if (listView.Columns.Count > 0)
			{
				currentColumn = 0;
			}
			listView.Sort();
		}

		void ColumnClick(object sender, ColumnClickEventArgs e)
		{
			currentColumn = e.Column;
			listView.Sort();
		}

		int IComparer.Compare(object x, object y)
		{
			int result = 0;
			// An out-of-range column, or an argument that is not a ListViewItem, compares equal
			// and leaves that pair's order to the sort; text comparison ignores case.
			if (currentColumn >= 0 && currentColumn < listView.Columns.Count)
			{
				ListViewItem item1 = x as ListViewItem;
				ListViewItem item2 = y as ListViewItem;
				if (item1 != null && item2 != null)
				{
					string text1 = item1.SubItems[currentColumn].Text;
					string text2 = item2.SubItems[currentColumn].Text;
					result = string.Compare(text1, text2, true);
				}
			}
			return result;
		}
	}
}
