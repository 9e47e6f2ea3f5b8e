// Stands in for SQL Server's Virtual Device Interface (the client side of VDI: a device set, its
// device and the commands SQL Server puts on it), which on Windows is shared memory between the
// backup program and SQL Server. Here the set listens on a loopback TCP port and writes that port
// into a file named after the instance (MSSQLSERVER for the default one) and the set, in the folder
// talrerix-vdi under the temp path. The SQL Server stand-in (stubs/SqlServer) reads that file for
// the name in VIRTUAL_DEVICE='...', connects, sends the device name (int32 length, UTF-8) and then
// drives the device with frames: a command (code byte, uint32 size, the data of a Write), answered
// by a completion (int32 code, then the data of a successful Read). Closing its end closes the
// device: GetCommand then returns false.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TalreRix.VirtualDeviceInterface
{
    public class VirtualDeviceSet : IDisposable
    {
        private readonly TcpListener _Listener;
        private readonly string _PortFile;
        private Socket _Socket;
        private string _DeviceName;

        public VirtualDeviceSet(string instanceName, string deviceSetName)
        {
            string folder = Path.Combine(Path.Combine(Path.GetTempPath(), "talrerix-vdi"), instanceName ?? "MSSQLSERVER");
            Directory.CreateDirectory(folder);
            _Listener = new TcpListener(IPAddress.Loopback, 0);
            _Listener.Start(1);
            _PortFile = Path.Combine(folder, deviceSetName);
            File.WriteAllText(_PortFile, ((IPEndPoint)_Listener.LocalEndpoint).Port.ToString());
        }

        /// <summary>
        /// Waits for the server to open the set (it does so when its statement names the set).
        /// </summary>
        public void InitConfiguration(TimeSpan timeout)
        {
            if (!_Listener.Server.Poll((int)(timeout.TotalMilliseconds * 1000), SelectMode.SelectRead))
            {
                throw new Exception("Can't configure vds: 0x80770003");
            }
            _Socket = _Listener.AcceptSocket();
            var reader = new BinaryReader(new NetworkStream(_Socket));
            _DeviceName = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
        }

        public VirtualDevice OpenDevice(string deviceName, TimeSpan? timeout)
        {
            if (_Socket == null || _DeviceName != deviceName)
            {
                throw new Exception("Can't open device: 0x80770002");
            }
            return new VirtualDevice(new NetworkStream(_Socket));
        }

        public void SignalAbort()
        {
            if (_Socket != null)
            {
                _Socket.Close();
            }
        }

        public void Dispose()
        {
            _Listener.Stop();
            SignalAbort();
            File.Delete(_PortFile);
        }
    }

    public class VirtualDevice
    {
        private readonly BinaryReader _Reader;
        private readonly BinaryWriter _Writer;

        internal VirtualDevice(Stream stream)
        {
            _Reader = new BinaryReader(stream);
            _Writer = new BinaryWriter(stream);
        }

        /// <summary>
        /// Waits for the server's next command; false once the server has closed the device.
        /// </summary>
        public bool GetCommand(DeviceCommand command, bool isBackup)
        {
            try
            {
                command.CommandCode = (DeviceCommandCode)_Reader.ReadByte();
                command.DataSize = _Reader.ReadUInt32();
                command.Data = command.CommandCode == DeviceCommandCode.Write
                    ? _Reader.ReadBytes((int)command.DataSize) : new byte[command.DataSize];
                return command.Data.Length == command.DataSize;
            }
            catch (IOException)
            {
                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        public void CompleteCommand(DeviceCommand command, CompletionCode completionCode)
        {
            _Writer.Write((int)completionCode);
            if (command.CommandCode == DeviceCommandCode.Read && completionCode == CompletionCode.Success)
            {
                _Writer.Write(command.Data, 0, (int)command.DataSize);
            }
            _Writer.Flush();
        }
    }

    public class DeviceCommand
    {
        public DeviceCommandCode CommandCode { get; internal set; }
        public uint DataSize { get; internal set; }
        public bool RetryGetCommand { get; internal set; }
        public byte[] Data { get; internal set; }

        /// <summary>
        /// Hands the data of a Read to the device.
        /// </summary>
        public void RestorePortion(byte[] buffer, int count)
        {
            Buffer.BlockCopy(buffer, 0, Data, 0, count);
        }
    }
}
