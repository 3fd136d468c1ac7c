namespace TordaNix.Data
{
	/// <summary>
	/// A named column of cells; each getter returns null unless the row's cell is of that type.
	/// </summary>
	public interface IColumn
	{
		string Name { get; }

		int Length { get; }

		CellType GetType(int rowIndex);

		decimal? GetNumber(int rowIndex);

		string GetText(int rowIndex);

		bool? GetBoolean(int rowIndex);

		string GetError(int rowIndex);
	}
}
