using System;
using System.Xml.XPath;

namespace TalreRix.AgentBLL.BackupDB
{
    /// <summary>
    /// A marker is a run of single-byte characters expected at a fixed offset, counted from the
    /// start or from the end of a buffer, optionally followed by a two-byte value.
    /// </summary>
    public class FileMark
    {
        /// <summary>
        /// Размер одного КБ в байтах (1024)
        /// </summary>
        private const int I_BYTE = 1024;

        /// <summary>
        /// Наименование маркера
        /// </summary>
        public readonly string MarkName;

        /// <summary>
        /// Смещение маркера от начала, либо конца файла
        /// </summary>
        public readonly uint Position;

        /// <summary>
        /// Флаг, определяет что смещение идет от начала файла
        /// </summary>
        public readonly bool PositionFormTheBegging;

        /// <summary>
        /// Значение маркера
        /// </summary>
        public FileMarkValue MarkValue;

        /// <summary>
        /// Маркер должен располагаться строго по заданному смещению
        /// </summary>
        public bool FixedPosition = true;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="name">Наименование маркера</param>
        /// <param name="position">Смещение маркера, от начала, либо конца файла</param>
        public FileMark(string name, uint position)
        {
            MarkName = name;
            if(position < 0)
                position = 0;
            // Position is unsigned, so it can never be below zero.
            Position = position ;
            MarkValue = null;
            // Offsets count from the start unless the four-argument constructor says otherwise.
            PositionFormTheBegging = true;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="name">Наименование маркера</param>
        /// <param name="position">Смещение маркера, от начала, либо конца файла</param>
        /// <param name="positionFormTheBegging">Смещение маркера идет от начала файла</param>
        /// <param name="valuePosition">Смещение значения маркера, от начала, либо конца файла</param>
        public FileMark(string name, uint position, bool positionFormTheBegging, uint valuePosition):this(name, position)
        {
            PositionFormTheBegging = positionFormTheBegging;
            // Only markers built through this constructor carry a value to read after a match.
            MarkValue = new FileMarkValue(valuePosition);
        }

        /// <summary>
        /// Определяет наличие маркера в заданном массиве байт
        /// </summary>
        /// <param name="start">Начальная позиция</param>
        /// <param name="end">Конечная позиция</param>
        /// <param name="buffer">Массив байт в котором осуществляется поиск</param>
        /// <param name="size">Ограничение массива по размеру</param>
        /// <returns></returns>
        private bool findItself(int start, int end, byte[] buffer, int size)
        {
            int start_ = start;
            // The whole range [start_, end) must lie inside size; each retry moves the window
            // forward by one KB, so with a non-fixed position the marker is looked for at start,
            // start+1024, start+2048 and so on.
            while (size >= end)
            {
                bool find = true;
                for (int i = start_; i < end; i++)
                {
                    // Each character of the name is turned into one byte, so the name must hold
                    // only characters below 256; a larger one makes Convert.ToByte throw.
                    if (buffer[i] != Convert.ToByte(MarkName[i - start_]))
                    {
                        // A fixed marker has no fallback offsets, so the first mismatch ends the
                        // search.
                        if (FixedPosition)
                            return false;
                        find = false;
                        break;
                    }
                }
                if (find)
                    return true;
                start_ = start_ + I_BYTE;
                end = end + I_BYTE;
            }
            return false;
        }

        /// <summary>
        /// В заданном массиве байт определяет наличие себя и вычисляет свое значени, если таковое есть
        /// </summary>
        /// <param name="buffer">Массив байт в котором осуществляется поиск</param>
        /// <param name="size">Размер массива</param>
        /// <returns></returns>
        public bool FindItself(byte[] buffer, uint size)
        {
            uint start;
            if (PositionFormTheBegging)
                start = Position;
            else
                start = size - Position;

            // The end is exclusive, one byte for each character of the name.
            uint end = start + (uint)(MarkName.Length);

            if (size < end)
                return false;

            if(!findItself((int)start, (int)end, buffer, (int)size))
                return false;

            // The value is read only after the marker itself has matched.
            if (MarkValue != null)
                MarkValue.FindValue(buffer, size, PositionFormTheBegging);

            return true;
        }
    }

    /// <summary>
    /// A little-endian unsigned number of Size bytes, read at its own offset from the start or end
    /// of the buffer.
    /// </summary>
    public class FileMarkValue
    {
        public readonly uint Position;
        public uint Value;

        public readonly uint Size = 2;

        public FileMarkValue(uint position)
        {
            Position = position;
        }

        public void FindValue(byte[] buffer, uint size, bool positionFormTheBegging)
        {
            uint start;
            if (positionFormTheBegging)
                start = Position;
            else
                start = size - Position;

            // The last byte of the value; with Size 2 and start 10, end is 11.
            uint end = start + Size - 1;

            uint result = 0;
            // The loop walks from the highest byte down, so the first buffer byte ends up least
            // significant: bytes 0x34, 0x12 give 0x1234. A long index lets the loop stop when
            // start is 0 instead of wrapping.
            for (long i = end; i >= start; i--)
            {
                result = result * 256;
                result = result + buffer[i];
            }
            Value = result;
        }
    }
}
