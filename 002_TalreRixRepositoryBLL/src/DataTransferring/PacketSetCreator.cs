/*
 * Builds packets in the same layout as PacketCreator, but moves each finished packet at once into
 * a list of Packet objects together with its fragment count. SaveFragment buffers data and updates
 * the checksum, CreatePacket turns a full buffer into a Packet, and Flush packs whatever remains.
 * NeedFix tells the caller when the list has reached PacketCountInSet packets; the caller then
 * reads GetCheckSum and GetPackets and calls ClearPackets. Once GetCheckSum has been called the
 * checksum is fixed, and SaveFragment throws until ClearPackets resets it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL.DataTransferring
{
    /// <summary>
    /// Пакет открыт для записи для класса PacketSetCreator 
    /// </summary>
    public class PacketSetCreator : IDisposable
    {
        /// <summary>
        /// Открытый заголовок пакета - маркер HI
        /// </summary>
        private static readonly Byte[] HeadMarker = Encoding.ASCII.GetBytes("HI");

        /// <summary>
        /// Размер пакета. При достижении этого размера буфер упаковывается в пакет.
        /// Также используется как начальная ёмкость потоков BufferStream и PacketStream
        /// </summary>
        private readonly Int32 PacketSize;

        /// <summary>
        /// сколько пакетов класть в общий пакет
        /// </summary>
        private readonly Int32 PacketCountInSet;

        /// <summary>
        /// Контейнер, который работает с базовым потоком пакета
        /// </summary>
        private BinaryWriter Writer;

        /// <summary>
        /// Промежуточный буфер, в котором будет накапливаться пакет
        /// </summary>
        private MemoryStream BufferStream;

        /// <summary>
        /// Упакованный пакет 
        /// </summary>
        private MemoryStream PacketStream;

        /// <summary>
        /// Длины упакованных фрагментов, которые записываются в открытую часть заголовка
        /// </summary>
        private List<Int32> FragmentLengths;

        //вычислитель контрольной суммы
        private ICheckSumCalculator _CheckSumCalculator;

        /// <summary>
        /// Null until GetCheckSum computes it; while it is set, SaveFragment refuses new data.
        /// </summary>
        private Byte[] _CheckSum;

        private Boolean CanFlushBuffer
        {
            get
            {
                return (BufferStream.Position >= PacketSize);
            }
        }
 
        /// <summary>
        /// Finished packets wait here until ClearPackets; GetPackets returns this same list object.
        /// </summary>
        private readonly List<Packet> Packets = new List<Packet>();

        /// <summary>
        /// Создаёт экземпляр класса PacketSetCreator в режиме записи 
        /// </summary>
        public PacketSetCreator(Int32 packetSize, Int32 packetCountInSet)
        {
            PacketSize = packetSize;
            PacketCountInSet = packetCountInSet;

            BufferStream = new MemoryStream(PacketSize);
            PacketStream = new MemoryStream(PacketSize);


            Writer = new BinaryWriter(PacketStream);

            FragmentLengths = new List<int>();

            _CheckSumCalculator = CheckSumCalculatorFactory.GetCalculator();
            _CheckSum = null;
        }

        private void WriteMarker()
        {
            Writer.Write(HeadMarker);
        }
        private void CreatePacket()
        {
            WriteMarker();
            Writer.Write(FragmentLengths.Count);

            foreach (Int32 a in FragmentLengths)
            {
                Writer.Write(a);
            }

            WriteMarker();
            Writer.Write(BufferStream.ToArray());
            BufferStream.SetLength(0);

            {
                // The count must be taken before GetPacket, because GetPacket clears
                // FragmentLengths.
                Int32 count = FragmentLengths.Count;
                // PacketStream is emptied right away, so it never holds more than one packet and
                // each header lists only its own fragments.
                Packet packet = new Packet(GetPacket(), count);
                this.Packets.Add(packet);
            }
        }

        private byte[] GetPacket()
        {
            //упакованный пакет
            byte[] result = PacketStream.ToArray();
            //очистка пакета и длин упакованных фрагментов
            PacketStream.SetLength(0);
            FragmentLengths.Clear();
            return result;
        }

        /// <summary>
        /// Помещает фрагмент в буфер пакета и учитывает его в контрольной сумме.
        /// Когда буфер достигает размера пакета, из него формируется пакет
        /// </summary>
        /// <param name="data"></param>
        public void SaveFragment(byte[] data, int length)
        {
            // New data after the checksum was read would not be reflected in the cached value, so
            // it is refused until ClearPackets.
            if (_CheckSum != null)
                throw new Exception("_CheckSum is not null");

            _CheckSumCalculator.AddData(data, 0, length);
            BufferStream.Write(data, 0, length);
            FragmentLengths.Add(length);

            // With PacketSize 100, fragments of 60 and 50 bytes produce one Packet with
            // FragmentCount 2 holding 126 bytes.
            if (CanFlushBuffer)
                CreatePacket();
        }

        public void Flush()
        {
            // An empty buffer adds no packet, so repeated Flush calls add nothing.
            if (this.BufferStream.Position > 0)
            {
                this.CreatePacket();
            }
        }

        public Boolean NeedFix()
        {
            // True once the list holds PacketCountInSet packets or more; nothing is sent or
            // cleared automatically.
            return Packets.Count >= PacketCountInSet;
        } 

        public byte[] GetCheckSum()
        {
            if (_CheckSum == null)
            {
                // Computed once and cached; later calls return the same array until ClearPackets.
                _CheckSum = _CheckSumCalculator.GetResult();
            }

            return _CheckSum;
        }

        public List<Packet> GetPackets()
        {
            return Packets;
        }

        public void ClearPackets()
        {
            _CheckSum = null;
            // Callers still holding the list from GetPackets see it emptied, because it is the
            // same object.
            this.Packets.Clear();
            // Resetting here makes the next set's checksum start from the next fragment saved.
            _CheckSumCalculator.ResetChecksum();
        }

        /// <summary>
        /// Освобождает все ресурсы
        /// </summary>
        public void Dispose()
        {
            MemoryWorker.Dispose(ref BufferStream);
            MemoryWorker.Dispose(ref Writer);
        }
    }

    /// <summary>
    /// One finished packet's bytes and the number of fragments in it.
    /// </summary>
    public class Packet
    {
        public readonly Byte[] Data;
        public readonly Int32 FragmentCount;

        public Packet(Byte[] data,Int32 fragmentCount)
        {
            Data = data;
            FragmentCount = fragmentCount;
        }
    } 
}
