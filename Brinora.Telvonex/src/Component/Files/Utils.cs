/*
 * Static helpers for file handling: opening a file through the shell with one retry, making a file
 * name unique within a folder, and classifying files by extension. GetName and GetExt split a name
 * at its last dot, and the other helpers build on them. Extension checks ignore case and treat an
 * empty extension as no match.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Brinora.Telvonex.Native;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Component;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Files
{
	public class Utils
	{
		public const string DOC_EXT = "doc";
		private const string XLS_EXT = "xls";
    
		public static readonly string[] IMG_EXTS = {"jpg", "jpeg", "gif", "png", "bmp"};
		
		public static readonly string[] TXT_EXTS = {"txt", DOC_EXT, "ini",  "log", "cpp", "java", "html", "php", "asp", "jsp"};
		
		public static bool OpenFile(string path)
		{
			// On failure it waits 500 ms and tries once more; it returns false only when both
			// attempts fail.
			if (!Utils.ShellExecuteExOpen(path, 0))
			{
				System.Threading.Thread.Sleep(500);
				if (!Utils.ShellExecuteExOpen(path, 0))
					return false;
			}
			return true;
		}
        
		/// <summary>
		/// Inserts " (n)" before the extension, counting up from 1 until the name is free in the
		/// folder. With "report.txt" and "report (1).txt" present, it returns "report (2).txt", and
		/// "notes" becomes "notes (1)". A free name comes back unchanged.
		/// </summary>
		public static string CreateNonDuplicateName(string folderPath, string fileName)
		{
			string curName = fileName;
			string baseName = GetName(fileName);
			string ext = GetExt(fileName);
			int i = 1;
            
			while (File.Exists(Path.Combine(folderPath, curName)))
			{
				StringBuilder sb = new StringBuilder(baseName).Append(" (").Append(i).Append(")");
				if (!AbstractStringResources.IsEmptyString(ext))
					sb.Append(".").Append(ext);
                
				curName = sb.ToString();
				i++;
			}
            
			return curName;
		}

	    public static bool IsImage(string ext)
		{
			if (AbstractStringResources.IsEmptyString(ext)) return false;
			
			string extLower = ext.ToLower();
			for (int i = 0; i < IMG_EXTS.Length; i++)
			{
				if (IMG_EXTS[i].Equals(extLower))
					return true;
			}
			return false;
		}
        
		public static bool IsTxt(string ext)
		{
			if (AbstractStringResources.IsEmptyString(ext)) return false;
			
			string extLower = ext.ToLower();
			for (int i = 0; i < TXT_EXTS.Length; i++)
			{
				if (TXT_EXTS[i].Equals(extLower))
					return true;
			}
			return false;
		}
        
		public static bool IsDoc(string ext)
		{
			// "doc" also appears in TXT_EXTS, so a .doc file answers true to both IsTxt and IsDoc.
			if (AbstractStringResources.IsEmptyString(ext)) return false;
			
			string extLower = ext.ToLower();
			return extLower.Equals(DOC_EXT);
		}
        
		public static bool IsXls(string ext)
		{
			if (AbstractStringResources.IsEmptyString(ext)) return false;
			
			string extLower = ext.ToLower();
			return extLower.Equals(XLS_EXT);
		}
        
		public static string GetName(string fullName)
		{
			if (AbstractStringResources.IsEmptyString(fullName)) return "";
			
			// Splits at the last dot, so "a.tar.gz" gives "a.tar" and ".ini" gives an empty name.
			int dotIdx = fullName.LastIndexOf('.');
			if (dotIdx != -1)
				return fullName.Substring(0, dotIdx);
			else
				return fullName;
		}
        
		public static string GetExt(string fullName)
		{
			if (AbstractStringResources.IsEmptyString(fullName)) return "";
			
			// "a.tar.gz" gives "gz", and a name ending in a dot gives an empty extension.
			int dotIdx = fullName.LastIndexOf('.');
			if (dotIdx != -1)
				return fullName.Substring(dotIdx + 1);
			else
				return "";
		}
        
		public static bool IsDirectory(FileSystemInfo info)
		{
			// True only when a directory exists at that path at the time of the call. It is false
			// for files and for entries removed since the info was created.
			return new DirectoryInfo(info.FullName).Exists;
		}
        
		private static bool ShellExecuteExOpen(string file, int iDistance)
		{
			return ShellExecute.Execute(file, WindowStyle.Show, "", "Open", iDistance);
		}
    }
}
