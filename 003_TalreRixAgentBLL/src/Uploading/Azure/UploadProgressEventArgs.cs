/*
 * Turns a stream of processed byte counts into a percentage and throttled progress events for an
 * upload. After Init sets the total, ProgressListener accumulates counts and raises
 * ProgressChanged with the time since the previous event and the bytes processed since then. An
 * event fires when the percentage has grown and a minute has passed, or once when a zero count
 * marks the end.
 */
using System;

namespace TalreRix.AgentBLL.Uploading.Azure
{
    public class UploadProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Временной интервал, прошедший с момента предыдущего обновления прогресса.
        /// Обновления прогресса происходят с интервалом в 1 минуту.
        /// </summary>
        public readonly long DurationMs;
        /// <summary>
        /// Размер передаваемой порции данных, на основании которых был обновлен прогресc.
        /// </summary>
        public readonly long Size;

        public UploadProgressEventArgs(long milliseconds, long size)
        {
            DurationMs = milliseconds;
            Size = size;
        }
    }

    /// <summary>
    /// Класс, предназначенный для обработки информации по прогрессу выгрузки данных.
    /// </summary>
    public class ProgressListener
    {
        public long TotalDataSize { get; private set; }
        public long ProcessedDataSize { get; private set; }
        public int Percent { get; private set; }

        private long PortionSize;
        private DateTime _LastUpdateTime;
        private bool AtEnd = false;

        /// <summary>
        /// Обработчик событий, вызываемых не чаще раза в минуту и в конце выгрузки.
        /// </summary>
        public event EventHandler<UploadProgressEventArgs> ProgressChanged;

        public void Init(long totalDataSize)
        {
            TotalDataSize = totalDataSize;
        }

        public void Update(long processedDataSize)
        {
            // Without subscribers or a total, counts are not accumulated at all.
            if (ProgressChanged == null || TotalDataSize == 0)
                return;

            ProcessedDataSize += processedDataSize;
            PortionSize += processedDataSize;

            // Whole-number percent; example: 255 of 1000 bytes gives 25.
            var percent = Convert.ToInt32((ProcessedDataSize*100)/TotalDataSize);

            bool percentDidChanged;
            var atEnd = false;
            if (processedDataSize == 0 && !AtEnd)
            {
                percentDidChanged = true;
                atEnd = true;
                AtEnd = true;
            }
            else if (percent > Percent)
            {
                percentDidChanged = true;
            }
            else
            {
                percentDidChanged = false;
            }

            if (!percentDidChanged)
                return;

            Percent = Math.Min(percent, 100);

            long durationMs;
            // The first change only starts the clock with a duration of 0, so it raises no event
            // unless it is the end; later events need 60 seconds since the last one.
            if (_LastUpdateTime == DateTime.MinValue)
            {
                _LastUpdateTime = DateTime.Now;
                durationMs = 0;
            }
            else
            {
                var now = DateTime.Now;
                var duration = now.Subtract(_LastUpdateTime);
                durationMs = Convert.ToInt64(duration.TotalMilliseconds);
            }


            if (durationMs >= TimeSpan.FromSeconds(60).TotalMilliseconds || atEnd)
            {
                _LastUpdateTime = DateTime.Now;
                if (ProgressChanged != null)
                {
                    ProgressChanged(this, new UploadProgressEventArgs(durationMs, PortionSize));
                }
                // Bytes from suppressed updates build up in PortionSize until an event reports
                // them.
                PortionSize = 0;
            }
        }
    }
}
