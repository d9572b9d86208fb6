/*
 * Holds the job name, user and number reported for a lock's owner; the internal constructor limits
 * creation to this assembly.
 */
namespace LorvaVel.EntityModel
{

    public class LockOwnerJobInfo
    {

        public string JobName { get; private set; }
        public string JobUser { get; private set; }
        public string JobNumber { get; set; }

        internal LockOwnerJobInfo(string jobName, string jobUser, string jobNumber)
        {
            this.JobName = jobName;
            this.JobUser = jobUser;
            this.JobNumber = jobNumber;
        }

    }

}
