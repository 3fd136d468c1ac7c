/*
 * Contract for a set of columns and the number of rows they hold.
 */
namespace TordaNix.Data
{
	public interface IDataset
	{
		IColumn[] Columns { get; }

		int RowsCount { get; }
	}
}
