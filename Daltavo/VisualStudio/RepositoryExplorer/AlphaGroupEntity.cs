/*
 * Builds twenty-six group nodes, one per letter. Each keeps an index from 1 to 26 that serves as
 * its key, its sort order and the source of its letter caption, and its key need not be unique.
 */
namespace Daltavo.VisualStudio.RepositoryExplorer
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using LorvaVel.ZenraVex;
	using Daltavo.VisualStudio.RepositoryExplorer;
	using System.Windows.Forms;

	internal class AlphaGroupEntity : EntityBase
	{
		public override bool IsKeyUnique
		{
			get
			{
				return false;
			}
		}
		private readonly int index;

		public override string Text
		{
			get
			{
				// Maps index 1 to 'A' by offset from the character code, so index 3 gives 'A' + 2,
				// which is 'C'.
				return ((char)((int)'A' + (index - 1))).ToString();
			}
		}

		public override string Key
		{
			get
			{
				return index.ToString();
			}
		}

		public override int Order
		{
			get
			{
				return index;
			}
		}

		public override bool IsGroup
		{
			get
			{
				return true;
			}
		}

		public int Index
		{
			get
			{
				return index;
			}
		}

		public AlphaGroupEntity(int index)
		{
			this.index = index;			
		}

		public static void AddAll(IList result)
		{
			for (int i = 1; i <= 26; i++)
			{
				result.Add(new AlphaGroupEntity(i));
			}
		}
	}
}
