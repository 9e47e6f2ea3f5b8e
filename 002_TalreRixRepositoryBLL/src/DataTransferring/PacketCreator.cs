/*
 * Groups byte fragments into packets laid out as the ASCII marker "HI", an Int32 fragment count,
 * one Int32 length per fragment, a second "HI", and then the fragment bytes back to back.
 * SaveFragment adds data to BufferStream and to a running checksum. Once the buffer holds at least
 * PacketSize bytes, CreatePacket writes the header and data into PacketStream through Writer. The
 * caller checks CanSendPacket and takes the bytes with GetPacket, and at the end collects leftover
 * fragments with GetPacketFromRest. The checksum covers every fragment saved since the last
 * GetCheckSum call, across packets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL.DataTransferring
{
    /// <summary>
    /// Пакет открыт для записи для класса PacketCreator 
    /// </summary>
    public class PacketCreator : IDisposable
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
        public Int32 FragmentCount { get { return FragmentLengths.Count; } }

        //вычислитель контрольной суммы
        private ICheckSumCalculator _CheckSumCalculator;

        public Boolean CanSendPacket
        {
            get
            {
                // True once CreatePacket has written at least one packet that GetPacket has not
                // yet taken.
                return (this.PacketStream.Length != 0);
            }
        }

        private Boolean CanFlushBuffer
        {
            get
            {
                // A packet can exceed PacketSize: with PacketSize 100, fragments of 60 and 50
                // bytes flush at 110 buffered bytes.
                return (BufferStream.Position >= PacketSize);
            }
        }

        public Byte[] GetPacket()
        {
            //упакованный пакет
            byte[] result = PacketStream.ToArray();
            //очистка пакета и длин упакованных фрагментов
            PacketStream.SetLength(0);
            // FragmentLengths is cleared only here, not in CreatePacket, so the next header lists
            // only fragments saved after this call.
            FragmentLengths.Clear();
            return result;
        }

        public Byte[] GetCheckSum()
        {
            Byte[] result = _CheckSumCalculator.GetResult();
            // Resetting after reading makes the next checksum start from the next fragment saved.
            _CheckSumCalculator.ResetChecksum();
            return result;
        }

        /// <summary>
        /// Создаёт экземпляр класса PacketCreator в режиме записи 
        /// </summary>
        public PacketCreator(Int32 packetSize)
        {
            PacketSize = packetSize;

            BufferStream = new MemoryStream(PacketSize);
            PacketStream = new MemoryStream(PacketSize);

            Writer = new BinaryWriter(PacketStream);

            FragmentLengths = new List<int>();

            _CheckSumCalculator = CheckSumCalculatorFactory.GetCalculator();
        }

        /// <summary>
        /// Помещает фрагмент в буфер пакета и учитывает его в контрольной сумме.
        /// Когда буфер достигает размера пакета, из него формируется пакет
        /// </summary>
        /// <param name="data"></param>
        public void SaveFragment(byte[] data, int length)
        {
            // Only the first length bytes of data are used, both for the checksum and for the
            // buffer.
            _CheckSumCalculator.AddData(data, 0, length);
            BufferStream.Write(data, 0, length);
            FragmentLengths.Add(length);

            if (CanFlushBuffer)
                CreatePacket();
        }

        /// <summary>
        /// Освобождает все ресурсы
        /// </summary>
        public void Dispose()
        {
            MemoryWorker.Dispose(ref BufferStream);
            MemoryWorker.Dispose(ref Writer);
        }


        private void WriteMarker()
        {
            Writer.Write(HeadMarker);
        }

        private void CreatePacket()
        {
            // Worked size: fragments of 60 and 50 bytes give 2 + 4 + 2·4 + 2 + 110 = 126 bytes,
            // since BinaryWriter writes each Int32 as 4 bytes.
            WriteMarker();
            Writer.Write(FragmentLengths.Count);

            foreach (Int32 a in FragmentLengths)
            {
                Writer.Write(a);
            }

            WriteMarker();
            Writer.Write(BufferStream.ToArray());
            // Emptying the buffer also moves Position back to 0, so CanFlushBuffer stays false
            // until PacketSize bytes gather again.
            BufferStream.SetLength(0);
        }

        public byte[] GetPacketFromRest()
        {
            // With nothing buffered, returns an empty array and leaves PacketStream untouched.
            // Otherwise the packet built from the remainder is returned together with any packet
            // already waiting in PacketStream.
            if (BufferStream.Position > 0)
            {
                CreatePacket();
                return this.GetPacket();
            }
            else
            {
                return new byte[0];
            }
        }
    }
}
