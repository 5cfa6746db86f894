/*
 * Holds a node's name and path with its byte and file counts, split into good, I/O-error and
 * repaired, plus totals. Each setter goes through SetProperty from ViewModelBase, so any change
 * handling there runs whenever a value is assigned.
 */
using QuameLix.Infrastructure.Wpf;

namespace QuameLix.Models
{
	public class NodeStats : ViewModelBase
	{
		string name;
		string path;
		ulong goodBytes;
		ulong goodFiles;
		ulong ioErrBytes;
		ulong ioErrFiles;
		ulong repairedBytes;
		ulong repairedFiles;
		ulong totalBytes;
		ulong totalFiles;

		public string Name { get { return name; } set { SetProperty(ref name, value); } }
		public string Path { get { return path; } set { SetProperty(ref path, value); } }
		public ulong GoodBytes { get { return goodBytes; } set { SetProperty(ref goodBytes, value); } }
		public ulong GoodFiles { get { return goodFiles; } set { SetProperty(ref goodFiles, value); } }
		public ulong IOErrBytes { get { return ioErrBytes; } set { SetProperty(ref ioErrBytes, value); } }
		public ulong IOErrFiles { get { return ioErrFiles; } set { SetProperty(ref ioErrFiles, value); } }
		public ulong RepairedBytes { get { return repairedBytes; } set { SetProperty(ref repairedBytes, value); } }
		public ulong RepairedFiles { get { return repairedFiles; } set { SetProperty(ref repairedFiles, value); } }
		public ulong TotalBytes { get { return totalBytes; } set { SetProperty(ref totalBytes, value); } }
		public ulong TotalFiles { get { return totalFiles; } set { SetProperty(ref totalFiles, value); } }

		public NodeStats()
		{
			Clear();
		}

		/// <summary>
		/// Resets through the property setters rather than the fields, so a reset instance has
		/// empty strings, not null, and zero counts, and SetProperty sees every change; the
		/// constructor calls it so a new instance starts in that same state.
		/// </summary>
		public void Clear()
		{
			Name = "";
			Path = "";
			GoodBytes = 0UL;
			GoodFiles = 0UL;
			IOErrBytes = 0UL;
			IOErrFiles = 0UL;
			RepairedBytes = 0UL;
			RepairedFiles = 0UL;
			TotalBytes = 0UL;
			TotalFiles = 0UL;
		}
	}
}
