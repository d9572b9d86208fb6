/*
 * Applies and releases a named lock on the server for up to four identifiers, each cut to ten
 * characters. Lock turns the IG and ER results into ObjectAlreadyLockedException, telling a lock
 * held by the current session apart from one held elsewhere and carrying the owner's job details.
 * Unlock throws ObjectUnlockFailException on any result but OK.
 */
using System;
using System.Linq;

using LorvaVel;
using System.Windows.Forms;


namespace LorvaVel.EntityModel {
    public abstract class LogicalLock: Entity
    {

        protected abstract String Name { get; }
        protected abstract int IdCount { get; }
        protected abstract bool IsPermanent { get; }

        protected void Lock(object[] ids)
        {

            using (SessionHandle sessionHandle = Context.GetSession(this, true)) {

                Session session = (Session)sessionHandle;

                string jobName = "", jobUser = "", jobNumber = "";
                string[] _ids = GetIdentifiers(ids, false);

                string result = session.ApplyLock(IsPermanent, Name, _ids[0], _ids[1], _ids[2], _ids[3], out jobName, out jobUser, out jobNumber);
                ExceptionHelper.ThrowOnFail(session);

                var info = new LockOwnerJobInfo(jobName, jobUser, jobNumber);

                // Any result other than IG or ER makes Lock return normally.
                if (result == "IG") {
                    throw new ObjectAlreadyLockedException(true, info, "Already locked by current session: " + Name);
                }
                else if (result == "ER") {
                    throw new ObjectAlreadyLockedException(false, info, "Already locked by another session:  " + Name);
                }
            }

        }

        protected void Unlock(object[] ids) {

            using (SessionHandle sessionHandle = Context.GetSession(this, true)) {

                Session session = (Session)sessionHandle;

                string[] _ids = GetIdentifiers(ids, true);
                String result = session.ReleaseLock(Name, _ids[0], _ids[1], _ids[2], _ids[3]);
                ExceptionHelper.ThrowOnFail(session);

                if (result != "OK") {
                    throw new ObjectUnlockFailException("Unable to unlock:  " + Name);
                }


            }

        }

        /// <summary>
        /// Always builds four slots: given ids via ToString, cut to ten characters, and missing
        /// ones as empty strings. For release, slots from ids.Length up to IdCount, capped at four,
        /// become ALL; for example IdCount 3 with one id gives [id, ALL, ALL, empty].
        /// </summary>
        private string[] GetIdentifiers(object[] ids, bool forRelease)
        {

            string[] r = new string[4];
            for (int i = 0; i < r.Length; i++)
            {
                string x = i < ids.Length ? ids[i].ToString() : "";
                if (x.Length > 10)
                {
                    x = x.Substring(0, 10);
                }
                r[i] = x;
            }
            if (forRelease)
            {
                for (int i = ids.Length; i < Math.Min(4, IdCount); i++)
                {
                    r[i] = "ALL";
                }
            }

            return r;

        }

    }
}
