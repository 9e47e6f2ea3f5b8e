/*
 * Keeps a process-wide record of the file streams that are currently open, keyed by GUID, with a
 * text description for each. Streams report themselves through StreamWasOpen and StreamWasClose,
 * and GetInfoAboutOpenStreams returns the descriptions that remain. All dictionary access is
 * serialized on one lock object.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TalreRix.RepositoryBLL
{
    /// <summary>
    /// Записывает информацию о действиях с потоками работы с файлами. 
    /// </summary>
    public class FileStreamWatcher
    {
        static FileStreamWatcher _Instance;

        public static FileStreamWatcher Instance
        {
            get
            {
                // Created on first use. The protected constructor means only this property or a
                // derived class can make an instance.
                if (_Instance == null)
                    _Instance = new FileStreamWatcher();
                return _Instance;
            }
        }

        protected FileStreamWatcher()
        {
            _ActiveStreams = new Dictionary<Guid, string>();
            locker = new object();
        }

        Dictionary<Guid, string> _ActiveStreams;
        object locker;

        public void StreamWasOpen(Guid fileStreamId, string info)
        {
            lock (locker)
            {
                // A GUID that is already present keeps its first description, and the new one is
                // dropped.
                if (!_ActiveStreams.ContainsKey(fileStreamId))
                {
                    _ActiveStreams.Add(fileStreamId, info);
                    return;
                }
                
            }
        }

        public void StreamWasClose(Guid fileStreamId)
        {
            lock (locker)
            {
                // Closing an unknown or already removed GUID does nothing.
                if (_ActiveStreams.ContainsKey(fileStreamId))
                {
                    _ActiveStreams.Remove(fileStreamId);
                    return;
                }
                
            }
        }

        public string GetInfoAboutOpenStreams()
        {
            lock (locker)
            {
                var result = new StringBuilder();
                // Each description is followed by '|', so two open streams give a|b| and none
                // gives an empty string.
                foreach (var current in _ActiveStreams.Values)
                {
                    result.Append(current);
                    result.Append("|");
                }
                return result.ToString();
            }
        }
    }
}
