/*
 * Holds synchronized file records together with the last synchronization time and a non-model
 * flag, both fixed at construction. Records are appended through Add and read back by enumeration
 * in insertion order, with no way to remove them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Renravel.Dal.Interface.DataCarrier
{
    public class SynchronizedFileCollection : IEnumerable<SynchronizedFileDco>
    {
        public SynchronizedFileCollection(DateTime lastSyncTimeStamp, bool nonModelsAffected)
        {
            _synchronizedFiles = new List<SynchronizedFileDco>();
            LastSyncTimeStamp = lastSyncTimeStamp;
            NonModelsAffected = nonModelsAffected;
        }

        public DateTime LastSyncTimeStamp { get; private set; }

        public bool NonModelsAffected { get; private set; }

        public IEnumerator<SynchronizedFileDco> GetEnumerator()
        {
            return _synchronizedFiles.GetEnumerator();
        }

        /// <summary>
        /// Forwards to the generic enumerator so both forms walk the same list.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Adding while an enumeration is in progress makes that enumerator throw
        /// InvalidOperationException on its next step.
        /// </summary>
        public void Add(SynchronizedFileDco synchronizedFile)
        {
            _synchronizedFiles.Add(synchronizedFile);
        }

        private readonly List<SynchronizedFileDco> _synchronizedFiles;
    }
}
