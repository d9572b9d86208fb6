namespace LorvaVel.EntityModel
{
  /// <summary>
  /// These settings sit together on one options object.
  /// </summary>
  public interface ContextOptions
  {
    RowIdentityType RowIdentityType { get; set; }
    bool PerformBasicDataValidation { get; set; }
    bool PerformServerValidationOnSubmitChanges { get; set; }
    bool CheckUpdateConflicts { get; set; }
    bool UpdateModifiedColumnsOnly { get; set; }
    DataSourceType DataSource { get; set; }
    bool UpdateLocalValuesAfterSubmitChanges { get; set; }
    bool ListAutoLoadEnabled { get; set; }
    /// <summary>
    /// The name marks this as a wait; the unit cannot be seen in the code shown.
    /// </summary>
    int AttemptUpdateLockingWait { get; set; }
    bool AutoDeleteDependentRecords { get; set; }
    /// <summary>
    /// in some use-cases you need to lock the record first before making any updates because you need to first make decisions based on the data in the row.
    /// </summary>
    bool LockRowBeforeUpdate { get; set; }

  }
}
