/*
 * Appends one timestamped UTF-8 line to log.txt at the system drive root, reopening the file on
 * every call and ignoring any write error.
 */
using System;
using System.IO;
using System.Text;

namespace lanrinia
{
	public class FileWrite
	{
		public static void writeLog(string msg)
		{
			FileStream fs = null;
			string systemPath = System.Environment.ExpandEnvironmentVariables("%systemdrive%");
			string fileName = systemPath + "\\log.txt";
			Encoding encoding = Encoding.UTF8;
			byte[] data = encoding.GetBytes(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  =====  " + msg + "\r\n");
			try
			{
				fs =  File.OpenWrite(fileName);
				// OpenWrite starts at offset zero, so seeking to Length appends instead of
				// overwriting.
				fs.Position = fs.Length;
				fs.Write(data, 0, data.Length);
			}
			catch (Exception)
			{

			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
				}
			}
		}
	}
}
