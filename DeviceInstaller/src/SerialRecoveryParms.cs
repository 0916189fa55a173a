/*
 * Holds the settings for a serial recovery run as a mutable data object. The constructor takes all
 * eleven values at once, and each SR_ property reads or replaces one backing field directly, with
 * no checks or conversion. Callers may therefore change any setting after construction.
 */
using Lormerio.Platforms;
using Lormerio.IO;
using Lormerio.Common;

namespace DeviceInstaller
{
	public class SerialRecoveryParms
	{
		//Private members
		
		private Lormerio.Platforms.LoadType m_loadType;
		private Lormerio.Common.BaudRate m_baudRate;
		private Lormerio.Platforms.EraseType m_eraseType;
		/// <summary>
		/// The zero initializer never survives construction, because the only constructor assigns
		/// this field from its minNumPages argument.
		/// </summary>
		private int m_minNumPages = 0;
		private Lormerio.Platforms.DownLoadType m_downLoadType;
		private Lormerio.Platforms.StorageType m_storageType;
		private char m_bracket;
		private bool m_romCompressed;
		private bool m_useHeader;
		private string m_dstniLoader;
		private bool m_useAtSign;

		/// <summary>
		/// Standard constructor 
		/// </summary>
		public SerialRecoveryParms(LoadType loadType, BaudRate baudRate, EraseType eraseType, int minNumPages,
									DownLoadType downLoadType, 
									StorageType storageType, char bracket,
									bool romCompressed, bool useHeader, string dstniLoader, bool useAtSign)
		{
			// Each argument is stored as given, so null strings or out-of-range numbers pass
			// through unchanged.
			m_loadType = loadType;
			m_baudRate = baudRate;
			m_eraseType = eraseType;
			m_minNumPages = minNumPages;
			m_downLoadType = downLoadType;
			m_storageType = storageType;
			m_bracket = bracket;
			m_romCompressed = romCompressed;
			m_useHeader = useHeader;
			m_dstniLoader = dstniLoader;
			m_useAtSign = useAtSign;
		}
			
		#region "Properties"


		public LoadType SR_LoadType
		{
			get 
			{
				return m_loadType;
			}
			set 
			{
				m_loadType = value;
			}
		}

		
		public BaudRate SR_BaudRate
		{
			get 
			{
				return m_baudRate;
			}
			set 
			{
				m_baudRate = value;
			}
		}

		
		public EraseType SR_EraseType
		{
			get 
			{
				return m_eraseType;
			}
			set 
			{
				m_eraseType = value;
			}
		}

		
		/// <summary>
		/// Backed by m_minNumPages despite the differing name; the setter accepts any int,
		/// including zero or negative values.
		/// </summary>
		public int SR_MinNumPageToErase
		{
			get 
			{
				return m_minNumPages;
			}
			set 
			{
				m_minNumPages = value;
			}
		}


		public DownLoadType SR_DownLoadType
		{
			get 
			{
				return m_downLoadType;
			}
			set 
			{
				m_downLoadType = value;
			}
		}

		
		public StorageType SR_StorageType
		{
			get 
			{
				return m_storageType;
			}
			set 
			{
				m_storageType = value;
			}
		}

		
		/// <summary>
		/// Holds a single char as passed in; nothing here limits which characters are allowed.
		/// </summary>
		public char SR_Bracket
		{
			get 
			{
				return m_bracket;
			}
			set 
			{
				m_bracket = value;
			}
		}
		
		public bool SR_RomCompressed
		{
			get 
			{
				return m_romCompressed;
			}
			set 
			{
				m_romCompressed = value;
			}
		}

		public bool SR_UseHeader
		{
			get 
			{
				return m_useHeader;
			}
			set 
			{
				m_useHeader = value;
			}
		}


		/// <summary>
		/// Returns the loader string exactly as stored, which is null if null was passed to the
		/// constructor or setter.
		/// </summary>
		public string SR_DstniLoader
		{
			get 
			{
				return m_dstniLoader;
			}
			set 
			{
				m_dstniLoader = value;
			}
		}


		public bool SR_UseAtSign
		{
			get 
			{
				return m_useAtSign;
			}
			set 
			{
				m_useAtSign = value;
			}
		}

		#endregion

	}
}
