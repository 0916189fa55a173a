using System;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.Reflection;
using Lormerio.Common;
using System.Runtime.InteropServices;
using System.IO.Ports;
using Microsoft.Win32;

namespace Lormerio.Common
{
	//*************************************************************
	// Begin public enum
	//*************************************************************
	/// <summary>
	/// The values are enumerated per Microsoft strategy which
	/// allows better interop strategies when communicating between
	/// COM and .NET code.
	/// </summary>
	[ComVisible(false)]
	public enum BaudRate
	{
		Baud300		= 300,
		Baud600		= 600,
		Baud1200		= 1200,
		Baud2400		= 2400,
		Baud4800		= 4800,
		Baud9600		= 9600,
		Baud19200		= 19200,
		Baud38400		= 38400,
		Baud57600		= 57600,
		Baud115200		= 115200,
		Baud230400		= 230400,
		Baud460800		= 460800,
        Baud921600     = 921600
	}
	//*************************************************************
	// End public enum
	//*************************************************************

	//*************************************************************
	// Begin delegates
	//*************************************************************
	public delegate void EvletixResourceParmChange();
	//*************************************************************
	// End delegates
	//*************************************************************
	//*************************************************************
	// Begin Common Class
	//*************************************************************

	/// <summary>
	/// <para>
	/// Class <c>EvletixCommon</c> provides common functions and properties
	/// </para>
	/// </summary>

	
	public sealed class EvletixCommon
	{
		// DATA

		public static string USB_DEVICES  = "USBSER";

		// FUNCTIONS

		/// <summary>
		/// Function GetVersion() returns a string of the current version
		/// </summary>
		public static string GetVersion() 
		{
			return GetVersion( Assembly.GetExecutingAssembly().GetName().Version );
		}

		/// <summary>
		/// Function GetVersion() will reformat the Version info to make it more
		/// useful. The assembly version is ordered as:
		///      Major Form Factor Version.
		///      Major Internal Version.
		///      Minor Internal Version.
		///      Revision
		/// It is formatted as:
		///      Major Form Factor Version.
		///      Major Internal Version.
		///      Minor Internal Version
		///      Minor Internal Version (2 digits), Type of Release, Revision
		/// </summary>
		public static string GetVersion( Version v ) {
			//Storing version variable
			string strRevision = v.Revision.ToString();
			string strExt = "";

			char[] trim = new char[]{'0'};

			// Seting type 
			string strType = "";

			// Get the build # - string
			string strBuild = v.Minor.ToString();
			string strBuild2 = "0";
			if(strBuild.Length > 2)
			{
				// Get the two minor version digits 
				strBuild2 = strBuild.Substring( strBuild.Length - 2, 2 );
				// Eliminating the zero element
				strBuild2 = strBuild2.TrimStart( trim );

				// An all-zero pair such as minor 1200 gives "" after trimming, so it is put back
				// to "0"; e.g. 1200 becomes 12 and 0.
				if(strBuild2 == "")
				{
					strBuild2 = "0";
				}
				// The digits left after dropping the last two become the middle part; minor 1205
				// gives 12 here and 5 above.
				strBuild = strBuild.Substring( 0, strBuild.Length - 2 );
			}
			else
			{
				// A minor of one or two digits is taken whole as the last part, with 0 as the
				// middle part; minor 7 gives 0 and 7.
				strBuild2 = strBuild;
				strBuild = "0";
			}

			// Get type of release
			if(strRevision.Length > 0)
			{
				// Only the first revision digit picks the release type; any digit other than 1 to
				// 4 adds no letters.
				switch(strRevision[0])
				{
					case '1' :
						strType += "D";
						break;
					case '2' :
						strType += "T";
						break;
					case '3' :
						strType += "B";
						break;
					case '4' :
						strType += "RC";
						break;
					default :
						break;
				}
			}

			// Get the release #
			if(strRevision.Length > 1)
			{
				// The digits after the first are the release number with leading zeros dropped;
				// revision 3005 gives "B5", and 3000 gives just "B".
				strExt = strRevision.Substring( 1 );
				// Eliminating the zero element
				strExt = strExt.TrimStart( trim );
			}

			return v.Major.ToString() + "." + strBuild + "." + strBuild2 + "." + v.Build.ToString() + strType + strExt;
		}//end function

		/// <summary>
		/// Function string parser
		/// </summary>
		public static string FormatStr(string str)
		{
			string st = "";
			try
			{
				char[] space = new char[]{' '};
				// here we get rid of the gabbage charecters
				str = str.Trim(space);

				// here we split the string into its space separated parts
				String[] parts = str.Split(space);

				// here we build the string to display
				for(int i = 0; i < parts.Length; i++)
				{
					// A line break goes before the 11th item and every 11th after it, so each full
					// line holds ten values.
					if(i%11 == 10)
					{
						st += "\n";
					}

					st += parts[i];

					// No separator follows the last item; the line break sits after the ", " of
					// the item before it.
					if(i < (parts.Length-1) )
					{
						st += ", ";
					}
				}
			}
			catch
			{
				// on failure the input is returned as it is
				st = str;
			}

			return st;
		}//end function

		/// <summary>
		/// Function BaudRateToString()
		/// </summary>
		public static string BaudRateToString( BaudRate baudRate )
		{
			// Each member's value is its speed, so Baud9600 gives "9600".
			return ((int)baudRate).ToString();
		}//end function

		/// <summary>
		/// Function GetComDictionary
		/// </summary>
		public static SortedDictionary<string,string> GetComDictionary()
		{
			// Local variables
			SortedDictionary<string,string> comDictionary = new SortedDictionary<string,string>();

			// Each key is a port name such as COM3 and each value is the device name from the
			// registry, so the dictionary is sorted by port name.
			FindAndAddComPortsInRegistry( comDictionary, @"HARDWARE\DEVICEMAP\SERIALCOMM" );

			return comDictionary;
		}//end function

		private static void FindAndAddComPortsInRegistry( SortedDictionary<String,String> comDictionary, String registryKey )
		{
			try
			{
				// If the key is missing, OpenSubKey returns null and the next call throws; the
				// catch below then leaves the dictionary empty.
				using (RegistryKey mainKey = Registry.LocalMachine.OpenSubKey( registryKey ))
				{
					string[] names = mainKey.GetValueNames();

					for (int i = 0; i < names.Length; i++)
					{
						// Add throws on a port name already present, and the catch ends the loop
						// there, so the dictionary keeps only the entries added before the repeat.
						comDictionary.Add( (string)mainKey.GetValue( names[i] ), names[i] );
					}
				}
			}
			catch
			{}
		}//end function

		/// <summary>
		/// Function GetCOMValueNames
		/// </summary>
		public static string[] GetComValueNames()
		{
			try
			{
				// These are the device names, not the port names; GetComNames returns the port
				// names.
				using (RegistryKey mainKey = Registry.LocalMachine.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM"))
				{
					return mainKey.GetValueNames();
				}
			}
			catch
			{
				// An empty array, never null, when the key cannot be read.
				return new string[0];
			}
		}//end function

		/// <summary>
		/// Function GetCOMNames
		/// </summary>
		public static string[] GetComNames()
		{
			try
			{
				using (RegistryKey mainKey = Registry.LocalMachine.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM"))
				{
					string[] names = mainKey.GetValueNames();
					string[] result = new string[names.Length];

					for (int i = 0; i < names.Length; i++)
					{
						// result[i] matches names[i] by index, so the two methods give arrays in the
						// same order.
						result[i] = (string) mainKey.GetValue( names[i] );
					}

					return result;
				}
			}
			catch
			{
				return new string[0];
			}			
		}//end function

		/// <summary>
		/// Function COMPortStringToInt() converts string COMXX to int value XX
		/// </summary>
		/// <param name="comPortString"></param>
		/// <returns></returns>
		public static int ComPortStringToInt( string comPortString )
		{
			// Local variables
			int comPortDescriptionIndex = comPortString.IndexOf( ' ' );
			string comPortStringTemp = comPortString;

			// Text after the first space, such as a description, is cut off; an index of 0 would
			// give an empty string, so it is not used.
			if ( comPortDescriptionIndex > 0 )
			{
				comPortStringTemp = comPortString.Substring( 0, comPortDescriptionIndex );
			}

			// skip the 3 chars of the "COM" prefix to get XX out of COMXX
			comPortStringTemp = comPortStringTemp.Substring( 3 );

			// Int16.Parse throws on empty or non-numeric text and on numbers above 32767; "COM12
			// (USB)" gives 12.
			return Int16.Parse( comPortStringTemp );
		}//end function

	}//end class
	//*************************************************************
	// End EvletixCommon
	//*************************************************************

	//*************************************************************
	// Begin EvletixResource Class
	//*************************************************************

	/// <summary>
	/// <para>
	/// Class <c>EvletixResource</c> provides methods for getting resources
	/// from a string table
	/// </para>
	/// </summary>
	public class EvletixResource
	{
		// DATA
		private static ResourceManager m_resourceManager;
		private static System.Globalization.CultureInfo m_cultureInfo;

		// FUNCTIONS
		/// <summary>
		/// Culture property - gets or sets the culture 
		/// </summary>
		public static System.Globalization.CultureInfo Culture 
		{
			get 
			{ 
				return (m_cultureInfo); 
			}
			set 
			{ 
				m_cultureInfo = value; 
			}
		}
		/// <summary>
		/// ResourceManager property - gets or sets the resource manager
		/// </summary>
		public static ResourceManager ResourceManager 
		{
			get 
			{ 
				return m_resourceManager;
			}
			set 
			{ 
				m_resourceManager = value; 
			}
		}

		/// <summary>
		/// Returns a string from the resource table
		/// </summary>
		public static string GetString(string preStr, string keyStr)
		{
			string retStr;
			string tmpStr;

			try
			{
				if(preStr == null)
				{
					// With no prefix the key is used as it is; otherwise the key is prefix + "." +
					// key.
					tmpStr = m_resourceManager.GetString( keyStr, m_cultureInfo );
				}
				else
				{
					tmpStr = m_resourceManager.GetString( preStr + "." + keyStr, m_cultureInfo );
				}

				int startIndex = 0;
				// This looks for the two characters backslash and n stored in the resource text,
				// not a real line break.
				int index = tmpStr.IndexOf("\\n", startIndex);

				if( index == -1)
				{
					retStr = tmpStr;
				}
				else
				{
					retStr = "";
					while(index != -1)
					{
						retStr = retStr + tmpStr.Substring(startIndex,index-startIndex)+"\n";
						// Skip past the two-character marker.
						startIndex = index+2;
						index = tmpStr.IndexOf("\\n", startIndex);
					}// end while
					retStr += tmpStr.Substring(startIndex);
				}
			}
			catch
			{
				// If the manager is unset, the key is missing or the lookup fails, the key itself
				// is shown, so the caller always gets text back.
				retStr = keyStr;
			}
			// Leading and trailing white space, including line breaks made from markers at the
			// ends, is removed.
			return retStr.Trim();
		}// end function
	}// end class
	//*************************************************************
	// End Class EvletixResource Class
	//*************************************************************

}// end namespace Lormerio.Common
