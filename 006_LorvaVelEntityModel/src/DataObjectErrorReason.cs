namespace LorvaVel.EntityModel
{
    /// <summary>
    /// An enumerated type indicating the error that occurred.
    /// </summary>
    public enum DataObjectErrorReason
    {
        /// <summary>
        /// Validation errors occurred due to prevalidation
        /// </summary>
        PrevalidationError = 0,

        /// <summary>
        /// Fatal errors occurred within the LorvaVel framework probably due to unrecoverable data occurences.
        /// </summary>
        FatalError,

        /// <summary>
        /// Validation errors occurred on the server, when SubmitChanges was executed.
        /// </summary>
        ValidationError,

        /// <summary>
        /// No record was found, when moving record pointer randomly.
        /// </summary>
        NoRecord,

        /// <summary>
        /// End of file has been reached, although we are trying to read next record.
        /// </summary>
        EndOfFileReached,

        /// <summary>
        /// Beginning of file has been reached, although we are trying to read the previous record.
        /// </summary>
        BeginningOfFileReached,

        /// <summary>
        /// When trying to random read a record with the key from database file, has not found matched key.
        /// </summary>
        KeyNotFound,

        /// <summary>
        /// When attempting to write a record to the database file, has found existing record match with key.
        /// </summary>
        KeyAlreadyExists
    }
}
