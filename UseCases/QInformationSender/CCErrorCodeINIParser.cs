using System;
using System.Runtime.InteropServices;
using System.Text;

namespace QInformationSender
{
	/// <summary>
	/// Reads single values from the INI file at path through the Win32 profile API.
	/// </summary>
	class CCErrorCodeINIParser
	{
		public String path;
		
		[DllImport("kernel32")]
		static extern int GetPrivateProfileString(String section,
			String key, String def, StringBuilder retVal,
			int size, String filePath);
		
		/// <summary>
		/// Constructor for the INIFile
		/// </summary>
		/// <param name="INIPath"></param>
		public CCErrorCodeINIParser(String INIPath)
		{
			path = INIPath;
		}
		
		
		/// <summary>
		/// Read Key Value from file
		/// </summary>
		/// <param name="Section"></param>
		/// <param name="Key"></param>
		/// <returns></returns>
		public String IniReadValue(String Section, String Key)
		{
			// Buffer capacity and size argument both use 255 characters, so longer values come
			// back cut short. A missing key yields an empty string.
			StringBuilder buffer = new StringBuilder(255);
			GetPrivateProfileString(Section, Key, "", buffer, 255, path);
			return buffer.ToString();
		}
	}
}
