/*
 * Tracks, for each client session Guid, a set of EGuiState flags marking what that session still
 * has to pick up. Producers OR flags into every session, or only into sessions watching a given
 * instance and database. A session clears its flags through ResetGuiState once it has handled
 * them. Every per-session call goes through GetStateObject, which creates a missing session,
 * stamps its access time and then prunes sessions that have been idle for more than two minutes.
 */
namespace TalreRix.AgentBLL
{
    using System;
    using System.Collections.Generic;

    using TalreRix.SharedLocalBLL.DAL;

    public class GuiStateSaver
    {
        /// <summary>
        /// Static, so every instance shares one lock; GetStateObject, the cleanup and every method
        /// that iterates Sessions take it.
        /// </summary>
        private static readonly object _LockObj = new object();
        /// <summary>
        /// Keyed by session Guid; entries are added only in GetStateObject and removed only by
        /// ClearObsoleteStates.
        /// </summary>
        private Dictionary<Guid, GuiStateInfo> Sessions;
        /// <summary>
        /// Starts at DateTime's default value, so the first cleanup check always passes.
        /// </summary>
        private DateTime _LastClearTime;

        public class GuiStateInfo
        {
            public EGuiState GuiState;
            public int InstanceId;
            public int DatabaseId;
            public DateTime LastDateAccess;
            public List<int> CompletedTasksetIds;

            public GuiStateInfo()
            {
                this.GuiState = 0;
                this.LastDateAccess = DateTime.Now;
            }
        }

        public GuiStateSaver()
        {
            Sessions = new Dictionary<Guid, GuiStateInfo>();
        }

        public void SetGuiState(EGuiState state)
        {
            lock (_LockObj)
            foreach (var item in this.Sessions.Values)
            {
                item.GuiState |= state;
            }
        }

        /// <summary>
        /// Sets flags only for sessions watching instanceId, where a DatabaseId below zero matches
        /// any database. E.g. for instance 5 and db 2, sessions watching 5/-1 and 5/2 get the flag,
        /// but 5/3 does not.
        /// </summary>
        public void SetGuiState(EGuiState state, int instanceId, int dbId)
        {
            lock (_LockObj)
            foreach (var item in this.Sessions.Values)
            {
                if (item.InstanceId == instanceId)
                {
                    if (item.DatabaseId == dbId || item.DatabaseId < 0)
                    {
                        item.GuiState |= state;
                    }
                }
            }
        }

        /// <summary>
        /// Appends the taskset ID to every session's list, creating the list on first use, and
        /// raises CompletedTasksetIds so each session can tell the list has new entries.
        /// </summary>
        public void InformTasksetComplete(int tasksetId)
        {
            lock (_LockObj)
            foreach (var item in this.Sessions.Values)
            {
                if (item.CompletedTasksetIds == null)
                {
                    item.CompletedTasksetIds = new List<int>();
                }

                item.CompletedTasksetIds.Add(tasksetId);
                item.GuiState |= EGuiState.CompletedTasksetIds;
            }
        }

        private void ClearObsoleteStates()
        {
            lock (_LockObj)
            {
                DateTime currentDate;

                DateTime now = DateTime.Now;
                // Pruning runs at most once per three minutes. E.g. if the last run was at 10:00,
                // a call at 10:02 returns at once, while one at 10:03 removes sessions last
                // accessed before 10:01.
                TimeSpan timeElapsed = now.Subtract(_LastClearTime);
                if (timeElapsed.TotalMinutes < 3)
                    return;

                currentDate = DateTime.Now;

                // Keys are gathered first because a Dictionary cannot be modified while it is
                // being enumerated.
                List<Guid> keysToRemove = new List<Guid>();
                foreach (KeyValuePair<Guid, GuiStateInfo> item in this.Sessions)
                {
                    if (currentDate.Subtract(item.Value.LastDateAccess).TotalMinutes > 2)
                    {
                        keysToRemove.Add(item.Key);
                    }
                }

                foreach (var item in keysToRemove)
                {
                    try
                    {
                        this.Sessions.Remove(item);
                    }
                    catch { }
                }

                this._LastClearTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Get state object for session.
        /// </summary>
        /// <param name="sessionId">Session ID.</param>
        /// <returns>State information object.</returns>
        public GuiStateInfo GetStateObject(Guid sessionId)
        {
            try
            {
                lock (_LockObj)
                {
                    if (this.Sessions.ContainsKey(sessionId))
                    {
                        GuiStateInfo info = this.Sessions[sessionId];
                        info.LastDateAccess = DateTime.Now;

                        return info;
                    }

                    else
                    {
                        // A new session starts with every flag set, so its first GetGuiState
                        // returns EGuiState.All.
                        var info = new GuiStateInfo()
                        {
                            LastDateAccess = DateTime.Now,
                            GuiState = SharedLocalBLL.DAL.EGuiState.All
                        };
                        Sessions.Add(sessionId, info);
                        return info;
                    }
                }
            }
            finally
            {
                // Pruning runs after the lookup, so the session just touched has a fresh access
                // time and is not removed.
                ClearObsoleteStates();
            }
        }


        public void SetWatchObject(Guid sessionId, int instanceId)
        {
            // A database of -1 makes the session match every database of the instance in
            // SetGuiState.
            this.SetWatchObject(sessionId, instanceId, -1);
        }

        public void SetWatchObject(Guid sessionId, int instanceId, int dbId)
        {
            GuiStateInfo info = GetStateObject(sessionId);

            info.InstanceId = instanceId;
            info.DatabaseId = dbId;
        }

        public void ResetGuiState(Guid sessionId)
        {
            GuiStateInfo info = GetStateObject(sessionId);
            info.GuiState = TalreRix.SharedLocalBLL.DAL.EGuiState.None;
        }

        public void ResetGuiState(Guid sessionId, EGuiState state)
        {
            GuiStateInfo info = GetStateObject(sessionId);
            // Clears only the given bits; any other pending flags stay set.
            info.GuiState &= ~state;
        }

        public EGuiState GetGuiState(Guid sessionId)
        {
            GuiStateInfo info = GetStateObject(sessionId);
            return info.GuiState;
        }
    }
}
