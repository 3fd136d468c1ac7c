/*
 * Stores each row as an int position into a shared Vocabulary, so a repeated value is kept only
 * once. Every getter looks up the row's position and forwards it to the vocabulary's method of the
 * same kind.
 */
namespace TordaNix.Data
{
	/// <summary>
	/// Column that holds, for each row, the position of that row's item in a vocabulary.
	/// </summary>
	internal class VocabularyColumn : IColumn
	{
		private readonly Vocabulary _vocabulary;
		private readonly int[] _positions;

		public string Name { get; }

		public int Length => this._positions.Length;

		public VocabularyColumn(string name, Vocabulary vocabulary, int[] positions)
		{
			this.Name = name;
			this._vocabulary = vocabulary;
			this._positions = positions;
		}

		/// <summary>
		/// An out-of-range rowIndex throws from the array access before the vocabulary is reached.
		/// </summary>
		public CellType GetType(int rowIndex) => this._vocabulary.GetType(this._positions[rowIndex]);

		public decimal? GetNumber(int rowIndex) => this._vocabulary.GetNumber(this._positions[rowIndex]);

		public string GetText(int rowIndex) => this._vocabulary.GetText(this._positions[rowIndex]);

		public bool? GetBoolean(int rowIndex) => this._vocabulary.GetBoolean(this._positions[rowIndex]);

		public string GetError(int rowIndex) => this._vocabulary.GetError(this._positions[rowIndex]);
	}
}
