/*
 * Presents the spool files of a user or an output queue as a read-only collection of SpoolFile
 * objects. The list is loaded from the server on the first use of the indexer, Count, Contains,
 * CopyTo or enumeration, and reloaded only by Refresh; subclasses pick the source by overriding
 * UserName, Queue and Library. Add, Clear and Remove always throw InvalidOperationException.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

using LorvaVel;
using System.Collections;

namespace LorvaVel.EntityModel {
    public abstract class SpoolFileCollection : Entity, ICollection<SpoolFile>
    {

        private List<SpoolFile> cache;


        /// <summary>
        /// All three default to null; a subclass overrides the ones that select its listing, since
        /// Populate checks UserName first, then Library.
        /// </summary>
        protected virtual String UserName {
            get { return null; }
        }

        protected virtual String Queue {
            get { return null; }
        }

        protected virtual String Library {
            get { return null; }
        }

        public SpoolFile this[int index]
        {
            get { return Cache[index]; }
        }

        /// <summary>
        /// Check if the entity has been initialized.
        /// </summary>
        private List<SpoolFile> Cache
        {
            get
            {
                if (this.cache == null)
                {
                    Populate();
                }
                return this.cache;
            }
        }

        public void Refresh()
        {
            Populate();
        }

        protected void Populate()
        {

            using (SessionHandle sessionHandle = Context.GetSession(this, true)) {

                IBMi ibmi = (IBMi)sessionHandle;
                List<IBMiSpoolFile> buffer = new List<IBMiSpoolFile>();
                String result;

                // UserName takes precedence over Queue and Library; Queue alone is used only when
                // both UserName and Library are null.
                if (UserName != null) {
                    result = ibmi.MakeSpoolFileListForUser(UserName, buffer);
                }
                else if (Library != null) {
                    result = ibmi.MakeSpoolFileListForQueue(Queue, Library, buffer);
                }
                else {
                    result = ibmi.MakeSpoolFileListForQueue(Queue, buffer);
                }
                ExceptionHelper.ThrowOnFail(ibmi);

                if (result != "OK") {
                    throw new OperationException("An error has occurred while retrieving spool files");
                }

                // Reached only after an OK result, so a failed reload leaves the earlier list
                // intact. Reloading clears the same list, so an enumerator obtained before Refresh
                // throws on its next MoveNext, as List<T> does after any change.
                if (cache == null) {
                    this.cache = new List<SpoolFile>();
                }
                else {
                    this.cache.Clear();
                }

                // Each load builds new SpoolFile instances, so items from an earlier load, and any
                // Content they cached, are not carried over.
                foreach(IBMiSpoolFile loSpoolFile in buffer)
                {
                    SpoolFile sf = new SpoolFile(Context, loSpoolFile);
                    this.cache.Add(sf);
                }

            }
            
        }

        #region ICollection<SpoolFile> Members

        void ICollection<SpoolFile>.Add(SpoolFile item)
        {
            throw new InvalidOperationException();
        }

        void ICollection<SpoolFile>.Clear()
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// SpoolFile does not override Equals, so Contains matches by reference, and an item taken
        /// before Refresh is no longer found.
        /// </summary>
        public bool Contains(SpoolFile item)
        {
            return Cache.Contains(item);
        }

        public void CopyTo(SpoolFile[] array, int arrayIndex)
        {
            Cache.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return Cache.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        bool ICollection<SpoolFile>.Remove(SpoolFile item)
        {
            throw new InvalidOperationException();
        }

        #endregion

        #region IEnumerable<SpoolFile> Members

        public IEnumerator<SpoolFile> GetEnumerator()
        {
            return Cache.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }


}
