/*
 * A FileStream that creates a file for writing, and that a download can pause or cancel between
 * writes. Each Write checks the shared DownloadProgressState first. While the state reads Paused,
 * the write blocks. On Cancelled, the stream closes itself once and drops the data. Otherwise it
 * writes the bytes and reports the byte count to the ProgressObserver.
 */
using System.IO;
using System.Threading;

namespace TalreRix.SharedLocalBLL.Downloading
{
    public class ControlledFileStream : FileStream
    {
        private readonly ProgressObserver Observer;
        private readonly DownloadProgressState State;
        private bool _Closed;

        public ControlledFileStream( string filename, ProgressObserver counter, DownloadProgressState state )
            : base( filename, FileMode.Create, FileAccess.Write, FileShare.Read )
        {
            Observer = counter;
            State = state;
        }

        public override void Write( byte[] buffer, int offset, int count )
        {
            switch( State.Status )
            {
            case UniversalTaskStatus.Paused:
                // Polls once a second on the writing thread. It resumes only after another party
                // changes the status, and then wakes the observer before writing the buffered
                // bytes.
                while( State.Status == UniversalTaskStatus.Paused )
                    Thread.Sleep( 1000 );
                Observer.WakeUp();
                break;
            case UniversalTaskStatus.Cancelled:
                // The flag keeps Close from running again; later writes after cancellation return
                // without writing or counting.
                if( !_Closed )
                {
                    _Closed = true;
                    Close();
                }
                return;
            }
            base.Write( buffer, offset, count );
            Observer.Inc( count );
        }
    }
}
