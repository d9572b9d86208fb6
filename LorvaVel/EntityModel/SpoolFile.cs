/*
 * Holds the attributes of one server spool file, copied from an IBMiSpoolFile record when it is
 * built, and fetches its text on demand. The Context is kept so that a later read of Content can
 * open a session, and the job name, user, job number and spool number together identify the file
 * in that request.
 */
using System;
using System.Linq;
using System.Collections.Generic;


using LorvaVel;

namespace LorvaVel.EntityModel
{
    public class SpoolFile
    {

        public string Name { get; private set; }
        public string JobName { get; private set; }
        public string UserName { get; private set; }
        public int JobNumber { get; private set; }
        public int Number { get; private set; }
        public int PageCount { get; private set; }
        public int CurrentPage { get; set; }
        public int CopiesLeftToPrint { get; private set; }
        public string Queue { get; private set; }
        public string Library { get; private set; }
        public string UserData { get; private set; }
        public string Status { get; private set; }
        public string FormType { get; private set; }
        public string Priority { get; private set; }

        private readonly Context context;
        private String content;

        /// <summary>
        /// The source's totalPages maps to PageCount and user maps to UserName; the other fields
        /// copy across by matching name.
        /// </summary>
        internal SpoolFile(Context context, IBMiSpoolFile loSpoolFile)
        {
            this.context = context;
            this.CopiesLeftToPrint = loSpoolFile.copiesLeftToPrint;
            this.CurrentPage = loSpoolFile.currentPage;
            this.FormType = loSpoolFile.formType;
            this.JobName = loSpoolFile.jobName;
            this.JobNumber = loSpoolFile.jobNumber;
            this.Library = loSpoolFile.library;
            this.Name = loSpoolFile.name;
            this.Number = loSpoolFile.number;
            this.PageCount = loSpoolFile.totalPages;
            this.Priority = loSpoolFile.priority;
            this.Queue = loSpoolFile.queue;
            this.Status = loSpoolFile.status;
            this.UserData = loSpoolFile.userData;
            this.UserName = loSpoolFile.user;
        }

        /// <summary>
        /// Fetched on first read and cached; an empty result is stored as an empty string rather
        /// than null, so it is not fetched again. A failed fetch throws and leaves the cache null,
        /// so the next read tries again.
        /// </summary>
        public String Content
        {
            get {
                if (this.content == null) {
                    RetrieveContent();
                }
                return this.content;
            }
        }

        private void RetrieveContent() {

            using (SessionHandle sessionHandle = context.GetSession(this, true)) {

                IBMi ibmi = (IBMi)sessionHandle;
                List<String> buffer = new List<String>();
                // Asks for the text without print control characters.
                String result = ibmi.GetSpoolFile(this.Name, this.JobName, this.UserName, this.JobNumber, this.Number
                    , IBMiSpoolFilePrintControlCharacter.None, buffer);
                ExceptionHelper.ThrowOnFail(ibmi);
                if (result != "OK") {
                    throw new OperationException("An error has occurred while retrieving spool file content: " + this.Name);
                }
                // Lines are joined with CRLF and no trailing break; lines A and B give "A\r\nB".
                this.content = String.Join("\r\n", buffer.ToArray());

            }
        }

    }


}
