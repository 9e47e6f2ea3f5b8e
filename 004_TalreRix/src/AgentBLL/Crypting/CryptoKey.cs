/*
 * Wraps a CryptoAPI provider context and a symmetric key derived from a pass phrase. A constructor
 * acquires the provider, hashes the pass phrase into a key and sets its IV. It then reads the
 * key's default padding, mode and effective length into Options, or writes them from Options. Each
 * native call is checked, and CryptoAPI.Failed is called whenever one returns false. Dispose
 * releases the key and then the provider.
 */
using System;
using TalreRix.RepositoryBLL.Crypting;

namespace TalreRix.SharedLocalBLL.Crypting
{
	public class CryptoKey : IDisposable
	{
		/// <summary>
		/// Provider handle; it must be acquired before the key is derived and released only after
		/// the key is destroyed.
		/// </summary>
		private IntPtr _hProv;
		private IntPtr _hKey;

		internal IntPtr hKey { get { return _hKey; } }

		public readonly CryptoOptions Options;
		public string PassPhrase { get; private set; }

		internal uint BlockLen
		{
			// Block length as the key reports it, in bits; GetSizeAfterEncryption divides it by 8.
			get { return GetParam( CryptoAPI.KP_BLOCKLEN ); }
		}

		private bool IsBlockAlgorithm
		{
			// Masks the algorithm ID and compares it with a fixed value; only when this holds are
			// padding, mode and mode bits read or applied.
			get { return (Options.CryptoAlgorithmID & 3840u) == 1536u; }
		}
		
		private bool IsRC2Algorithm
		{
			get { return (Options.CryptoAlgorithmID & 65295u) == CryptoAPI.CALG_RC2; }
		}

		private bool CanUseModeBits
		{
			get
			{
				// Mode bits are read or applied only in CFB or OFB mode.
				return Options.CipherMode == CryptoAPI.CRYPT_MODE_CFB || Options.CipherMode == CryptoAPI.CRYPT_MODE_OFB;
			}
		}

		#region .ctor
		public CryptoKey( string provider, uint type, uint cryptoAlgID, uint hashAlgID,
							string passPhrase, int keyGenMode )
		{
			// Padding, mode, mode bits and effective length start at zero here and are filled from
			// the key's own defaults by InitDefaultParams.
			Options = new CryptoOptions( provider, type, cryptoAlgID, hashAlgID, 0, 0, 0, 0, 0 );
			PassPhrase = passPhrase;
			// The provider must exist before the key is derived, and the key must exist before
			// GetParam can query it.
			_hProv = GetProviderContext();
			_hKey = GetHandleCryptoKey();
			InitDefaultParams();
		}

		public CryptoKey( CryptoOptions options, string passPhrase )
		{
			Options = options;
			PassPhrase = passPhrase;
			_hProv = GetProviderContext();
			_hKey = GetHandleCryptoKey();
			// The reverse of the other constructor: the stored Options are pushed into the new key
			// instead of read from it.
			ApplyParams();
		}
		#endregion

		private IntPtr GetProviderContext()
		{
			IntPtr hProv = IntPtr.Zero;
			string crypoProvider;

			// For the AES provider type, the provider name is chosen according to
			// OsIsOlderWindowsXP.
			if( Options.CryptoProviderType == CryptoAPI.PROV_RSA_AES &&
				Options.CryptoProvider.StartsWith( "Microsoft Enhanced RSA and AES Cryptographic Provider", StringComparison.InvariantCultureIgnoreCase ) )
			{
				crypoProvider = CryptoOptions.OsIsOlderWindowsXP() ? "Microsoft Enhanced RSA and AES Cryptographic Provider" : "Microsoft Enhanced RSA and AES Cryptographic Provider (Prototype)";
			}
			else
			{
				crypoProvider = Options.CryptoProvider;
			}

			// CRYPT_VERIFYCONTEXT acquires the provider without a persisted key container, which
			// is all that a derived, in-memory key needs.
			if( !CryptoAPI.CryptAcquireContext( ref hProv, null, crypoProvider, Options.CryptoProviderType,
				CryptoAPI.CRYPT_VERIFYCONTEXT ) )
			{
				CryptoAPI.Failed( "CryptAcquireContext" );
			}
			return hProv;
		}

		private void InitDefaultParams()
		{
			if( IsBlockAlgorithm )
			{
				Options.Padding = GetParam( CryptoAPI.KP_PADDING );
				Options.CipherMode = GetParam( CryptoAPI.KP_MODE );
				if( CanUseModeBits )
				{
					Options.ModeBits = GetParam( CryptoAPI.KP_MODE_BITS );
				}
			}
			if( IsRC2Algorithm )
			{
				Options.RC2EffectiveKeyLength = GetParam( CryptoAPI.KP_EFFECTIVE_KEYLEN );
			}
		}

		/// <summary>
		/// Standard two-call pattern: the first call with a null buffer returns the size, and the
		/// second fills the buffer.
		/// </summary>
		private uint GetParam( uint flag )
		{
			uint dataLen = 0;
			if( !CryptoAPI.CryptGetKeyParam( hKey, flag, null, ref dataLen, 0 ) )
			{
				CryptoAPI.Failed( string.Format( "CryptGetKeyParam - FLAG({0})", flag ) );
			}
			byte[] data = new byte[ dataLen ];
			if( !CryptoAPI.CryptGetKeyParam( hKey, flag, data, ref dataLen, 0 ) )
			{
				CryptoAPI.Failed( string.Format( "CryptGetKeyParam - FLAG({0})", flag ) );
			}
			// Only the first four bytes are read as a uint, so a parameter shorter than four bytes
			// makes BitConverter throw.
			uint value = BitConverter.ToUInt32( data, 0 );

			return value;
		}

		private void ApplyParams()
		{
			if( IsBlockAlgorithm )
			{
				ApplyParam( CryptoAPI.KP_PADDING, Options.Padding );
				ApplyParam( CryptoAPI.KP_MODE, Options.CipherMode );
				if( CanUseModeBits )
				{
					ApplyParam( CryptoAPI.KP_MODE_BITS, Options.ModeBits );
				}
			}
			if( IsRC2Algorithm )
			{
				ApplyParam( CryptoAPI.KP_EFFECTIVE_KEYLEN, Options.RC2EffectiveKeyLength );
			}
		}

		private void ApplyParam( uint flag, uint value )
		{
			byte[] data = BitConverter.GetBytes( value );
			if( !CryptoAPI.CryptSetKeyParam( hKey, flag, data, 0 ) )
			{
				CryptoAPI.Failed( string.Format( "CryptSetKeyParam - FLAG({0})", flag ) );
			}
		}

		/// <summary>
		/// Size of data of the given length once encrypted as a whole (final block included).
		/// A block cipher pads the last block (PKCS5), adding 1 to BlockLen/8 bytes; a stream
		/// cipher keeps the length.
		/// </summary>
		public long GetSizeAfterEncryption( long size )
		{
			// Example with a 128-bit block: blockSize is 16, so 20 bytes become 20 - 4 + 16 = 32,
			// and 32 bytes become 48, because a full block of padding is added.
			if( !IsBlockAlgorithm )
			{
				return size;
			}
			long blockSize = BlockLen / 8;
			return size - ( size % blockSize ) + blockSize;
		}

		public void Dispose()
		{
			// The key is destroyed before the context it was derived from is released.
			if( _hKey != IntPtr.Zero )
			{
				CryptoAPI.CryptDestroyKey( _hKey );
			}
			if( _hProv != IntPtr.Zero )
			{
				CryptoAPI.CryptReleaseContext( _hProv, 0 );
			}
		}

		/// <summary>
		/// Создает хендл ключа 
		/// </summary>
		/// <returns>хендл ключа</returns>
		private IntPtr GetHandleCryptoKey()
		{
			// Derives the key from the pass phrase: it is hashed as UTF-16 bytes and the key comes
			// from that hash. The hash is destroyed in the finally block whether or not derivation
			// succeeds.
			IntPtr hHash = IntPtr.Zero;
			IntPtr hKey = IntPtr.Zero;
			try
			{
				// создание хеша
				if( !CryptoAPI.CryptCreateHash( _hProv, Options.HashAlgorithmID, IntPtr.Zero, 0, ref hHash ) )
				{
					CryptoAPI.Failed( "CryptCreateHash" );
				}

				// заполнение хеша
				byte[] data = System.Text.Encoding.Unicode.GetBytes( PassPhrase );
				if( !CryptoAPI.CryptHashData( hHash, data, (uint)data.Length, 0 ) )
				{
					CryptoAPI.Failed( "CryptHashData" );
				}

				// генерация ключа			
				if( !CryptoAPI.CryptDeriveKey( _hProv, Options.CryptoAlgorithmID, hHash, 1u, ref hKey ) )
				{
					CryptoAPI.Failed( "CryptDeriveKey" );
				}

				// The IV is set here, before either constructor reads or applies the other key
				// parameters.
				GenIV( hKey, PassPhrase );
			}
			finally
			{
				if( hHash != IntPtr.Zero )
				{
					CryptoAPI.CryptDestroyHash( hHash );
				}
			}
			return hKey;
		}

		private void GenIV( IntPtr hKey, string passPhrase )
		{
			uint dwCount = 0;
			// Only the IV length is asked for; a buffer of that length is then set as the key's
			// IV.
			if( !CryptoAPI.CryptGetKeyParam( hKey, CryptoAPI.KP_IV, null, ref dwCount, 0 ) )
			{
				CryptoAPI.Failed( "CryptGetKeyParam - KP_IV" );
			}
			byte[] iv = new byte[ dwCount ];

			if( !CryptoAPI.CryptSetKeyParam( hKey, CryptoAPI.KP_IV, iv, 0 ) )
			{
				CryptoAPI.Failed( "CryptSetKeyParam - KP_IV" );
			}
		}
	}
}
