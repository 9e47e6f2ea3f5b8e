using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.Scheduling
{
    /// <summary>
    ///     Base scheduled task.
    /// </summary>
    public abstract class BaseScheduledTask
    {
        /// <summary>
        /// The time
        /// </summary>
        public readonly ScheduleTime Time;

        /// <summary>
        /// The enabled
        /// </summary>
        public bool Enabled = true;

        /// <summary>
        ///     Gets the task id.
        /// </summary>
        /// <value>
        ///     The task id.
        /// </value>
        public abstract ScheduledTaskId TaskId { get; }

        /// <summary>
        ///     Gets the name of the task.
        /// </summary>
        /// <value>
        ///     The name of the task.
        /// </value>
        public abstract string TaskName { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseScheduledTask"/> class.
        /// </summary>
        /// <param name="time">The time.</param>
        public BaseScheduledTask(ScheduleTime time)
        {
            // Time is readonly, so the schedule is fixed for the lifetime of the task.
            Time = time;
        }

        /// <summary>
        ///     Executes this instance.
        /// </summary>
        /// <returns>ScheduledTaskResultType.</returns>
        public abstract ScheduledTaskResultType Execute();
    }
}
