namespace TordaNix.Data
{
	internal class Dataset : IDataset
	{
		public IColumn[] Columns { get; }

		/// <summary>
		/// The first column's length, 0 when there are no columns.
		/// </summary>
		public int RowsCount => this.Columns.Length == 0 ? 0 : this.Columns[0].Length;

		public Dataset(IColumn[] columns)
		{
			this.Columns = columns;
		}
	}
}
