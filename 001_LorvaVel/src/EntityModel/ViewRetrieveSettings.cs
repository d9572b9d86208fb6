/*
 * Holds options for reading a view; the constructor calls Reset for defaults, and Apply copies
 * three of them onto a File.
 */
using System;

namespace LorvaVel.EntityModel
{
	public class ViewRetrieveSettings
	{
		public int BlockSize 
		{ 
			get; 
			set; 
		}
		public int SelectLimit 
		{ 
			get; 
			set; 
		}
		public bool ReadBackwards 
		{ 
			get; 
			set; 
		}
		public bool UseKeyAsStartingPosition 
		{ 
			get; 
			set; 
		}
		public bool MarkInvalidFields 
		{ 
			get; 
			set; 
		}

		public int KeepLastCount { get; set; }

		public bool LockRow { get; set; }

		internal ViewRetrieveSettings()
		{
			this.Reset();
		}

		/// <summary>
		/// Copies only block size, select limit and invalid-field marking; the other four options
		/// are not passed to the File here.
		/// </summary>
		internal void Apply(File file)
		{
			file.BlockSize = this.BlockSize;
			file.SelectLimit = this.SelectLimit;
			file.MarkInvalidFields = this.MarkInvalidFields;
		}

		public void Reset()
		{
			// Both limits start at Int32.MaxValue, the largest int.
			this.SelectLimit = Int32.MaxValue;
			this.BlockSize = Int32.MaxValue;
			this.ReadBackwards = false;
			this.UseKeyAsStartingPosition = false;
			this.MarkInvalidFields = true;
			this.KeepLastCount = 0;
			this.LockRow = false;
		}
	}
}
