namespace LorvaVel.EntityModel
{
	/// <summary>
	/// Options that drive how a <see cref="Context"/> behaves.
	/// </summary>
	public interface ContextOptions
	{
		/// <summary>
		/// Defines how DataObjects identify rows so that operations like Update can be executed.
		/// Defaults to RowIdentityType.UseRelativeRecordNumberWhenAvailable.
		/// </summary>
		RowIdentityType RowIdentityType { get; set; }

		/// <summary>
		/// Enables or disables the default 'old EMMA' behaviour where all properties are validated for null,
		/// types and lengths before actions are performed. Defaults to true.
		/// </summary>
		bool PerformBasicDataValidation { get; set; }

		/// <summary>
		/// Enables or disables Validate Objects method of a Context while executing SubmitChanges method. Defaults to false.
		/// </summary>
		bool PerformServerValidationOnSubmitChanges { get; set; }

		/// <summary>
		/// Enables or disables the old 'cross check for modified values before update' function. Defaults to false.
		/// </summary>
		bool CheckUpdateConflicts { get; set; }

		/// <summary>
		/// Updates only the columns that have been modified in the Entity model proper.
		/// </summary>
		bool UpdateModifiedColumnsOnly { get; set; }

		/// <summary>
		/// Determines where DataObjects are retrieved from. Defaults to DataSourceType.Database.
		/// </summary>
		DataSourceType DataSource { get; set; }

		/// <summary>
		/// Enables or disables the old 'refresh after update' function. Defaults to false.
		/// </summary>
		bool UpdateLocalValuesAfterSubmitChanges { get; set; }

		/// <summary>
		/// This the old 'no i/o on gets' option. Defaults to false.
		/// </summary>
		bool ListAutoLoadEnabled { get; set; }

		/// <summary>
		/// Defines how many times, and where to we try to grab the lock - defaults to attempt the lock at the server once a numbers of times.
		/// </summary>
		int AttemptUpdateLockingWait { get; set; }

		/// <summary>
		/// This is the 'remove' options in EMMA.
		/// </summary>
		bool AutoDeleteDependentRecords { get; set; }

		/// <summary>
		/// Lock row in database before update. If AttemptUpdateLockingWait property is > 0 this property is de-facto enabled.  Defaults to false. 
		/// </summary>
		bool LockRowBeforeUpdate { get; set; }
	}
}
