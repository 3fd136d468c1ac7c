using System;

namespace TordaNix.Data
{
	/// <summary>
	/// Column in which all cells contain the same value.
	/// </summary>
	internal class ConstantColumn : IColumn
	{
		private readonly CellType _type;
		private readonly object _constant;

		public string Name { get; }

		public int Length { get; }

		/// <summary>
		/// Creates a column in which all rows contain the same value.
		/// </summary>
		/// <param name="length">Column length (row count).</param>
		/// <param name="constant">Value which should be inserted in each row.</param>
		/// <param name="type">The cell type of the value.</param>
		/// <param name="name">The name of the new column.</param>
		public ConstantColumn(int length, object constant, CellType type, string name)
		{
			this.Length = length;
			this._constant = constant;
			this._type = type;
			this.Name = name;
		}

		/// <summary>
		/// Each getter ignores rowIndex and returns null unless the requested kind matches the
		/// column's cell type. The cast assumes the constant was stored with a runtime type
		/// matching that cell type.
		/// </summary>
		public string GetError(int rowIndex)
		{
			if (this._type != CellType.Error)
				return null;

			return (string)this._constant;
		}

		public string GetText(int rowIndex)
		{
			if (this._type != CellType.Text)
				return null;

			return (string)this._constant;
		}

		public decimal? GetNumber(int rowIndex)
		{
			if (this._type != CellType.Number)
				return null;

			return (decimal?)this._constant;
		}

		public bool? GetBoolean(int rowIndex)
		{
			if (this._type != CellType.Boolean)
				return null;

			return (bool?)this._constant;
		}

		public Nothing GetNothing(int rowIndex)
		{
			if (this._type != CellType.Nothing)
				return null;

			return (Nothing)this._constant;
		}

		/// <summary>
		/// The same type for every row; rowIndex is never checked against Length.
		/// </summary>
		public CellType GetType(int rowIndex)
		{
			return this._type;
		}
	}
}
