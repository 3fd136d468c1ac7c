/*
 * Carries the file to import and its cancellation token; the single-argument constructor uses
 * CancellationToken.None, so that import cannot be cancelled.
 */
using System.Threading;

namespace TordaNix.Drivers
{
	public class ImportConfig
	{
		public string FileName { get; }

		public CancellationToken Token { get; }

		public ImportConfig(string fileName, CancellationToken token)
		{
			this.FileName = fileName;
			this.Token = token;
		}

		public ImportConfig(string fileName) : this(fileName, CancellationToken.None) { }
	}
}
