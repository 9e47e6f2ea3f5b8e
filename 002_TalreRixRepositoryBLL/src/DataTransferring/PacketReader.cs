/*
 * Parses one packet in the layout PacketCreator writes and hands out its fragments one per Read
 * call. The first Read triggers StartRead. StartRead checks the leading "HI" marker, the fragment
 * count and each length, reads the second marker, and compares the total length with the bytes
 * left. Every problem found is recorded in _ErrorManager rather than thrown. Read returns an empty
 * array whenever the error manager holds errors or all fragments have been returned; otherwise it
 * returns the next fragment's bytes in header order.
 */
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TalreRix.RepositoryBLL.DataTransferring
{
    /// <summary>
    /// Пакет открыт для чтения для класса PacketReader
    /// </summary>
    public class PacketReader:IDisposable
    {
        /// <summary>
        /// Поток для чтения данных из базового потока пакета
        /// </summary>
        private BinaryReader Reader;

        /// <summary>
        /// Длины фрагментов в пакете, которые будут отдаваться наружу
        /// </summary>
        private List<Int32> FragmentLengths;

        private readonly IErrorManager _ErrorManager;

        /// <summary>
        /// Номер массива FragmentLengths, который будет отдаваться наружу
        /// </summary>
        private Int32 CurrentFragment;

        /// <summary>
        /// Конструктор класса PacketReader
        /// </summary>
        /// <param name="data">Массив байт, с которым работает создаваемый объект</param>
        public PacketReader(Byte[] data, IErrorManager errorManager)
        {
            // The reader works directly on the given array; no bytes are checked until the first
            // Read.
            MemoryStream mStream = new MemoryStream(data);
            Reader = new BinaryReader(mStream);
            _ErrorManager = errorManager;
        }

        /// <summary>
        /// Проверяет верность открытого маркера пакета
        /// </summary>
        /// <returns>Истина, если открытый маркер пакета корректен, иначе Ложь</returns>
        private Boolean ReadMarker()
        {
            // At the end of the stream ReadBytes returns fewer than 2 bytes, and such a short
            // marker fails the comparison.
            byte[] MarkerData = Reader.ReadBytes(2);
            String MarkerText = Encoding.ASCII.GetString(MarkerData);
            if (String.Compare(MarkerText, "HI") != 0)
            {
                _ErrorManager.AddError("При разборе пакета ожидался маркер HI. Длина пакета: {0}",Reader.BaseStream.Length);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Производит чтение открытой службной информации в пакете и очерёдность чтения содержимого самого пакета
        /// </summary>
        private void StartRead()
        {
            if (!ReadMarker())
                return;
            Int32 Length = this.Reader.ReadInt32();
            Int64 remaining = Reader.BaseStream.Length - Reader.BaseStream.Position;
            // Each length takes 4 bytes, so the count cannot exceed the remaining bytes divided by
            // 4: with 120 bytes left after the count, at most 30 fragments pass. A negative or
            // larger count records an error and leaves FragmentLengths null.
            if (Length < 0 || Length > remaining / sizeof(Int32))
            {
                _ErrorManager.AddError("При разборе пакета получено неверное количество фрагментов. Длина пакета: {0}", Reader.BaseStream.Length);
                return;
            }
            FragmentLengths = new List<int>();

            Int64 totalLength = 0;
            for (Int32 i = 0; i < Length; i++)
            {
                Int32 FragmentLength = this.Reader.ReadInt32();
                if (FragmentLength < 0)
                {
                    _ErrorManager.AddError("При разборе пакета получена неверная длина фрагмента. Длина пакета: {0}", Reader.BaseStream.Length);
                    return;
                }
                // Summed as Int64 so that many large lengths cannot overflow before the comparison
                // with the bytes left.
                totalLength += FragmentLength;
                FragmentLengths.Add(FragmentLength);
            }

            //Закрытый маркер пакета можно не проверять, поскольку в случае неверного количества
            //данных будет сгенерировано исключение выхода за границу потока ввода/вывода
            ReadMarker();

            // Worked check: for the 126-byte packet with lengths 60 and 50, the position after the
            // second marker is 16, so 110 bytes remain and the total of 110 passes. An excess only
            // records an error, and Read then returns nothing.
            if (totalLength > Reader.BaseStream.Length - Reader.BaseStream.Position)
            {
                _ErrorManager.AddError("При разборе пакета длины фрагментов превышают размер данных. Длина пакета: {0}", Reader.BaseStream.Length);
            }
        }

        public byte[] Read()
        {
            if (FragmentLengths == null)
            {
                this.StartRead();
            }
            // HasErrors is tested first, which keeps a null FragmentLengths left by a failed
            // StartRead from being dereferenced.
            if (_ErrorManager.HasErrors || (CurrentFragment >= FragmentLengths.Count))
            {
                return new byte[0];
            }
            // CurrentFragment starts at 0 and advances by one per call, so fragments come back in
            // header order.
            int length = FragmentLengths[CurrentFragment++];
            return Reader.ReadBytes(length);
        }

        /// <summary>
        /// Освобождает все внутренние объекты
        /// </summary>
        public void Dispose()
        {
            MemoryWorker.Dispose(ref Reader);
        }
    }
}
