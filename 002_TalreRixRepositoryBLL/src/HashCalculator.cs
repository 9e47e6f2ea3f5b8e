/*
 * Computes one combined SHA-256 value over data fed in pieces. Input is buffered in 64 KiB chunks,
 * each full chunk and the final partial chunk are hashed separately, and the chunk hashes are
 * XORed together. GetHash finishes the last chunk and caches the result, and the next AddData
 * after it starts a new value. Because XOR is its own inverse, SubtractHash can remove a known
 * chunk hash from the total.
 */
using System;
using System.Security.Cryptography;

namespace TalreRix.RepositoryBLL
{
  public class HashCalculator
  {
    public const int HASH_SIZE = 32; // (256/8) bytes 

    private readonly SHA256 CryptoProvider = SHA256.Create();

    private int CurrentPosBuffer;
    private byte[] Hash;
    private byte[] BufferDataForHash;
    private bool HashCalculated;

    public HashCalculator()
    {
      BufferDataForHash = new byte[65536];
      CurrentPosBuffer = 0;
      Hash = null;
      HashCalculated = false;
    }

    private void Reset()
    {
      Hash = null;
      Array.Clear(BufferDataForHash, 0, BufferDataForHash.Length);
      CurrentPosBuffer = 0;
      HashCalculated = false;
    }

    public void AddData(byte[] data)
    {
      AddData(data, 0, data.Length);
    }

    public void AddData(byte[] data, int offset, int length)
    {
      // Data added after GetHash begins a fresh hash instead of extending the finished one.
      if (HashCalculated)
        Reset();

      int dataOffset = offset;
      while (length > 0)
      {
        int bytesLeft = BufferDataForHash.Length - CurrentPosBuffer;
        // An exact fit leaves the buffer full but unhashed; it is hashed on the next AddData, with
        // zero bytes copied, or by GetHash.
        if (bytesLeft >= length)
        {
          Buffer.BlockCopy(data, dataOffset, BufferDataForHash, CurrentPosBuffer, length);
          CurrentPosBuffer += length;
          length = 0;
        }
        else
        {
          // The buffer overflows: fill it, hash the full 64 KiB, then loop with the rest. Example:
          // 100000 bytes into an empty buffer hashes 65536 bytes here and leaves 34464 buffered
          // for GetHash.
          Buffer.BlockCopy(data, dataOffset, BufferDataForHash, CurrentPosBuffer, bytesLeft);
          ComputeHash(BufferDataForHash.Length);
          Array.Clear(BufferDataForHash, 0, BufferDataForHash.Length);
          CurrentPosBuffer = 0;
          dataOffset += bytesLeft;
          length -= bytesLeft;
        }
      }
    }

    private void ComputeHash(int length)
    {
      // An empty tail adds nothing, so with no data at all GetHash returns null.
      if (length == 0)
        return;

      byte[] newHash;
      // Логика оптимизации: вместо Array.Copy (другой метод создания массива)
      // делаем копирование, только если буфер заполнен не полностью
      if (length == BufferDataForHash.Length)
      {
        newHash = CryptoProvider.ComputeHash(BufferDataForHash);
      }
      else
      {
        byte[] buff = new byte[length];
        Buffer.BlockCopy(BufferDataForHash, 0, buff, 0, length);
        newHash = CryptoProvider.ComputeHash(buff);
      }

      if (Hash == null)
      {
        Hash = newHash;
        return;
      }

      Hash = XORHashes(Hash, newHash);
    }

    /// <summary>
    /// Modifies hash1 in place and returns it; hash2 must be at least as long as hash1.
    /// </summary>
    public byte[] XORHashes(byte[] hash1, byte[] hash2)
    {
      for (int i = 0; i < hash1.Length; ++i)
      {
        hash1[i] = (byte)(hash1[i] ^ hash2[i]);
      }
      return hash1;
    }

    public byte[] GetHash()
    {
      // если Hash рассчитан, то просто выходим
      if (!HashCalculated)
      {
        ComputeHash(CurrentPosBuffer);
        HashCalculated = true;
      }
      return Hash;
    }

    public void SetHash(byte[] hash)
    {
      Reset();
      Hash = hash;
    }

    // It uses if we decide remove block from staging file, but hash of repo file has been calculated before remove block
    // Hash of removed block should be subtracted from total hash of file
    public void SubtractHash(byte[] hash)
    {
      if (hash == null)
        return;

      for (int i = 0; i < hash.Length; ++i)
      {
        Hash[i] = (byte)(Hash[i] ^ hash[i]);
      }
    }

    public byte[] ComputeHash(byte[] data)
    {
      AddData(data);
      return GetHash();
    }

    public byte[] ComputeHash(byte[] data, int offset, int length)
    {
      AddData(data, offset, length);
      return GetHash();
    }
  }
}
