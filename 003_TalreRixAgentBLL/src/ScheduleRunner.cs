/*
 * Starts a schedule by id. It loads the Cmn_Schedule row whose Id matches, and when one exists it
 * passes the row to Re_schedule.UpdateScheduleRuntimeAndRecurringCount.
 */
using System;
using System.Web;
using System.Data;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Linq;
using Telerik.Web.UI;
using System.Resources;
using System.Data.SqlClient;
using System.Data.Linq;



using System.Web.UI.WebControls;
using System.Security.Cryptography;
using Microsoft.VisualBasic;
using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL;
using TalreRix.StorageSharedTypes;
using TalreRix.AgentBLL;
using TalreRix.JobBLL;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Ionic.Utils.Zip;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System.Data.SqlServerCe;
namespace TalreRix.AgentBLL
{
    public static class ScheduleRunner
    {
        public static void StartScheduleByScheduleID(string scheduleId)
        {
            var scheduler = new DbScheduleContextDataContext();
            // scheduleId must hold an integer. FirstOrDefault yields null when no row matches, and
            // then nothing further runs.
            Cmn_Schedule schedule = scheduler.Cmn_Schedules.Where(p => p.Id == Convert.ToInt32(scheduleId)).FirstOrDefault();
            if (schedule != null)
            {
                // Any exception from the update is caught and dropped, so the caller gets no sign
                // that it failed.
                try
                {
                    Re_schedule task = new Re_schedule();
                    task.UpdateScheduleRuntimeAndRecurringCount(schedule);

                    
                }
                catch
                {
                }
            }
        }
    }
}
