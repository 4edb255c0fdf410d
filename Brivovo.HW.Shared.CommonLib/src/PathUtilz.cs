using System;
using System.IO;

namespace Brivovo.HW.Shared.CommonLib
{
	public class PathUtilz
	{
        public static string GetRelativeFilePath(string baseFolder, string filePath)
        {
			////////////////////////////////////////////////////////////////
			// GetRelativeFilePath() 
			// 
			// Expects baseFolder to be the path to a directory, not a file.
			//
			// If baseFolder is "C:\Temp\", and filepath is "C:\Temp\Poo\Somefile.tmp"
			// then GetRelativeFilePath() returns "Poo\Somefile.tmp"
			// 
			// If baseFolder is "C:\Temp\", and filepath is "C:\Somefile.tmp", then
			// GetRelativeFilePath() returns "..\Somefile.tmp"

			string savedCurrentDirectory = "";
			try
			{
				savedCurrentDirectory = Directory.GetCurrentDirectory();
				// Changes the process-wide working directory so that GetFullPath resolves a
				// relative filePath against baseFolder; the finally block restores it.
				Directory.SetCurrentDirectory(baseFolder);
                string[] splitBase = baseFolder.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				filePath = Path.GetFullPath(filePath);
                string[] splitFile = Path.GetDirectoryName(filePath).Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				int i = 0;

				for(; i<splitFile.Length; i++)
				{
					// Components are compared case-insensitively, as Windows paths are.
					if((i>=splitBase.Length) || string.Compare(splitBase[i],splitFile[i],true) != 0)
					{
						break;
					}
				}

				// No common first component, such as a different drive, yields an empty string
				// instead of a relative path.
				if(i == 0)
				{
					return "";
				}

				string	result = "";

				for(int j=i; j<splitBase.Length; j++)
				{
					// Empty components, such as the one left by a trailing separator, add no "..\"
					// step.
					if(splitBase[j].Length > 0)
					{
						result += "..\\";
					}
				}
				for(int j=i; j<splitFile.Length; j++)
				{
					if(splitFile[j].Length > 0)
					{
						result += splitFile[j] + "\\";
					}
				}
				result += Path.GetFileName(filePath);
				return result;
			}
			catch (System.Exception) { return ""; }
			finally
			{
				// Restore the original working directory
				if(savedCurrentDirectory.Length > 0)
				{
					Directory.SetCurrentDirectory(savedCurrentDirectory);
				}
			}
        }

		/*******************************************************************************
			ShortenPathname
			PURPOSE:  Shorten the length of the pathname
			RETURNS:  the shortened pathname
		*******************************************************************************/
		public static string ShortenPathname(string pathname, int maxLength)
		{
			if(pathname.Length <= maxLength)
			{
				// No work to do
				return pathname;
			}

			// Save the root, so that it stays at the front of the result
			string	root = Path.GetPathRoot(pathname);
			// A drive root like "C:\" already ends in a separator; a longer UNC root such as
			// "\\server\share" does not, so one is added.
			if(root.Length > 3)
			{
				// Same change for UNC paths.
				root += Path.DirectorySeparatorChar;
			}
			string	path = pathname.Substring(root.Length);

			string[]	dirs = path.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			int			lastDir = dirs.GetLength(0) - 1;

			// Case 1  There is no '\', so it is either a relative path, or a
			// DOS drive name ... or the last dir of a UNC share. It is what we should do if we're given a single
			// path, rather than a path and a file name.
			if (1 == dirs.GetLength(0))
			{
				if(dirs[0].Length > 5)
				{
					// A 3-character stub plus "..." needs 6 characters beyond the root.
					if(root.Length + 6 >= maxLength)
					{
						// Minimal representation: 3 chars of the name plus "..."
						return root + dirs[0].Substring(0, 3) + "...";
					}

					// If we have room, cut the pathname at its end instead.
					return pathname.Substring(0, maxLength - 3) + "...";
				}
			}
			else
			{
				// Case 2. We have a standard directory\filename situation.
				if(root.Length + 4 + dirs[lastDir].Length > maxLength)
				{
					root += "...\\";

					// A short file name is kept as it is
					int	fileNameLength = dirs[lastDir].Length;
					if(fileNameLength < 6)
					{
						return root + dirs[lastDir];
					}

					// If the file name won't fit, shorten it.
					if(root.Length + 6 >= maxLength)		// if it will still be too long ...
					{
						fileNameLength = 3;					// ... this is the min. representation for a filename
					}
					else
					{
						// Leaves exactly room for the trailing "..."; for maxLength 20 and root
						// "C:\...\" (7 chars) the name keeps 10 characters.
						fileNameLength = maxLength - root.Length - 3;	// ... otherwise just enough to fill the rest of the space
					}

					return root + dirs[lastDir].Substring(0, fileNameLength) + "...";
				}

				// Case 3.  No directories to shorten, and will make the root contain "..." instead of e.g. "D:\".
				if(dirs.GetLength(0) == 2)
				{
					return root + "...\\" + dirs[1];
				}

				// Case 4.  Finally, the case of no easy answer. We need to figure out which part of the path to shorten.

				// Find the longest directory name, so we can shorten it.
				int	maxLenIndex = 0, maxLen = 0;
				for (int i=0; i<lastDir; i++)
				{
					if (dirs[i].Length > maxLen)
					{
						maxLenIndex = i;
						maxLen = dirs[i].Length;
					}
				}

				// The longest entry is replaced by an ellipse (...); widen the replaced range
				// to both sides while the result is still too long.
				int		workLen = pathname.Length - maxLen + 3;			// workLen == estimated length of the resultant
				int		shortenLowIndex = maxLenIndex;					// first directory component replaced by the ellipse
				int		shortenHighIndex = maxLenIndex + 1;				// first directory component kept after the ellipse
				while(workLen > maxLength)
				{
					if(shortenLowIndex > 0)
					{
						shortenLowIndex -= 1;
						// Each further component merged into the ellipse also drops its separator,
						// saving its length minus one.
						workLen -= dirs[shortenLowIndex].Length - 1;
					}

					if(workLen <= maxLength)
					{
						break;
					}

					if(shortenHighIndex < lastDir)
					{
						shortenHighIndex += 1;
						workLen -= dirs[shortenHighIndex - 1].Length - 1;
					}

					// Stops once every directory is inside the ellipse, even if the result is
					// still longer than maxLength.
					if((shortenLowIndex == 0) && (shortenHighIndex == lastDir))
					{
						break;
					}
				}

				// put the path back together
				for(int i=0; i<shortenLowIndex; i++)
				{
					root += dirs[i] + '\\';
				}

				root += "...\\";

				for(int i=shortenHighIndex; i<lastDir; i++)
				{
					root += dirs[i] + '\\';
				}
				return root + dirs[lastDir];		// Assumption:  The file name at the end of the path is not a problem, and doesn't need to be shortened.
			}
			return pathname;						// Case 5.  plain old give up
		}
    }
}
