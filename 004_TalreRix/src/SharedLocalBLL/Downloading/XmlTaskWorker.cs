/*
 * Turns an Actions XML document into task objects and back: ReadTasks builds one task per Action
 * element by its type attribute, and ToXml writes a task list in the same shape. Chaining works
 * through each task's PostActions. ReadFirstTask takes the first task from such a document and
 * stores the rest as that task's PostActions, so GetNextTask and GetFirstOnFailTask can peel off
 * one step at a time while carrying RootTaskId forward. On the failure path only tasks whose
 * ExecuteAnyway is true are kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Workers;

namespace TalreRix.SharedLocalBLL.Downloading
{
    public class XmlTaskWorker
    {
        /// <summary>
        /// Receives one trivial error when ReadTasks skips Action elements that have no type.
        /// </summary>
        private readonly IErrorManager _ErrorManager;

        public XmlTaskWorker(IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
        }

        /// <summary>
        /// An empty or null string gives an empty list. Malformed XML is not caught here, so the
        /// exception from LoadXml reaches the caller.
        /// </summary>
        public List<BaseTask> ReadTasks(string xmlTask)
        {
            if (string.IsNullOrEmpty(xmlTask))
            {
                return new List<BaseTask>();
            }

            List<BaseTask> tasks = new List<BaseTask>();

            bool parsingErrors = false;

            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xmlTask);

            // Only Action elements directly under a root Actions element are read, which is the
            // shape ToXml writes.
            XmlNodeList actions = doc.SelectNodes("/Actions/Action");
            foreach (XmlNode action in actions)
            {
                var actionType = XmlWorker.GetAttributeString(action, "type", "");

                // An Action without a type is skipped rather than treated as fatal. The flag
                // produces a single error entry for the whole document after the loop.
                if (string.IsNullOrEmpty(actionType))
                {
                    parsingErrors = true;
                    continue;
                }

                // Each task parses its own outer XML, so it receives exactly the single Action
                // element it was written as.
                BaseTask task;
                if (actionType == "download")
                {
                    task = new DownloadTask(action.OuterXml);
                }
                else if (actionType == "restoreDb")
                {
                    task = new RestoreDbTask(action.OuterXml);
                }
                else if (actionType == "emailNotify")
                {
                    task = new EmailNotifyTask(action.OuterXml);
                }
                else if (actionType == "validate")
                {
                    task = new ValidateIntegrityTask(action.OuterXml);
                }
                else if (actionType == "runSqlScript")
                {
                    task = new RunSqlScriptTask(action.OuterXml);
                }
                else if (actionType == "deleteFile")
                {
                    task = new DeleteFileTask(action.OuterXml);
                }
                else if (actionType == "showMsgBox")
                {
                    task = new ShowMsgBoxTask(action.OuterXml);
                }
                else
                {
                    // Unlike a missing type, an unrecognised type aborts the whole read with an
                    // exception, and no tasks are returned.
                    throw new NotSupportedException(actionType);
                }
                tasks.Add(task);
            }

            if (parsingErrors)
            {
                // The error text includes the full input XML.
                string errText = string.Format("xml download task parsing error: {0}", xmlTask);
                _ErrorManager.AddError(ErrorSeverityType.Trivial, errText);
            }

            return tasks;
        }

        /// <summary>
        /// create a task to execute after the specified task has been completed
        /// </summary>
        public BaseTask GetNextTask(BaseTask task)
        {
            // Returns null when there is no follow-up. Example: if the finished task's PostActions
            // lists download, validate and emailNotify, the download task is returned and its
            // PostActions holds validate and emailNotify.
            if (task == null || string.IsNullOrEmpty(task.PostActions))
            {
                return null;
            }

            BaseTask nextTask = ReadFirstTask(task.PostActions);
            if (nextTask != null)
            {
                // Copying RootTaskId keeps every step of the chain tied to the task that started
                // it.
                nextTask.RootTaskId = task.RootTaskId;
            }
            return nextTask;
        }

        /// <summary>
        /// Picks the first follow-up that must run even after a failure. Example: for PostActions
        /// A, B, C, D where only B and D have ExecuteAnyway true, A is skipped, B is returned, and
        /// B's PostActions holds only D.
        /// </summary>
        public BaseTask GetFirstOnFailTask(BaseTask task)
        {
            if (task == null || string.IsNullOrEmpty(task.PostActions))
            {
                return null;
            }

            BaseTask onFailTask = ReadFirstTask(task.PostActions, true);
            if (onFailTask != null)
            {
                onFailTask.RootTaskId = task.RootTaskId;
            }
            return onFailTask;
        }

        public BaseTask ReadFirstTask(string xmlActions)
        {
            return ReadFirstTask(xmlActions, false);
        }


        /// <summary>
        /// Consumes the list from the front. With onFail false the first task is taken; with onFail
        /// true, tasks are dropped until one has ExecuteAnyway set. Returns null if no task
        /// qualifies.
        /// </summary>
        private BaseTask ReadFirstTask(string xmlActions, bool onFail)
        {
            List<BaseTask> actions = ReadTasks(xmlActions);

            BaseTask action = null;
            if (actions != null)
            {
                while (actions.Count > 0)
                {
                    BaseTask a = actions[0];
                    actions.RemoveAt(0);
                    if (!onFail || a.ExecuteAnyway)
                    {
                        action = a;
                        break;
                    }
                }
            }

            if (action != null)
            {
                if (onFail)
                {
                    //keep only the records that have been tagged as run always
                    for (int i = actions.Count - 1; i >= 0; i--)
                    {
                        // The loop runs from the end so that each removal does not shift the
                        // indices still to be visited.
                        if (!actions[i].ExecuteAnyway)
                        {
                            actions.RemoveAt(i);
                        }
                    }
                }

                //prune out current action, return remaining actions xml
                if (actions.Count > 0)
                {
                    // The remaining tasks are serialized with includeInternal false; when none
                    // remain, PostActions is not assigned here.
                    action.PostActions = ToXml(actions, false);
                }

                return action;
            }

            return null;
        }

        /// <summary>
        /// Writes an Actions root with one Action per task in list order, the shape ReadTasks
        /// parses, and passes includeInternal on to each task's WriteTo.
        /// </summary>
        public string ToXml(IList<BaseTask> tasks, bool includeInternal)
        {
            var sb = new StringBuilder();
            using (var xmlWriter = new XmlTextWriter(new StringWriter(sb)))
            {
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("Actions");

                foreach (BaseTask task in tasks)
                {
                    task.WriteTo(xmlWriter, includeInternal);
                }

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
            }

            return sb.ToString();
        }
    }
}
