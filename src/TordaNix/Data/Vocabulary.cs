/*
 * Looks cells up by index in a table of typed entries. Each VocabularyItem holds a cell type and
 * an index: Text and Error entries point into the string array, Number entries into the decimal
 * array, and Boolean entries carry their value in the index itself. Every typed getter returns
 * null when the entry holds another type, so callers check GetType first.
 */
using System;

namespace TordaNix.Data
{
	internal class Vocabulary
	{
		private readonly string[] _strings;
		private readonly decimal[] _decimals;
		private readonly VocabularyItem[] _items;

		public Vocabulary(string[] strings, decimal[] decimals, VocabularyItem[] items)
		{
			this._strings = strings;
			this._decimals = decimals;
			this._items = items;
		}

		public string GetError(int i)
		{
			VocabularyItem item = this._items[i];
			if (item.Type != CellType.Error)
				return null;

			return _strings[item.Index];
		}

		public string GetText(int i)
		{
			VocabularyItem item = this._items[i];
			if (item.Type != CellType.Text)
				return null;
			
			return this._strings[item.Index];
		}

		public decimal? GetNumber(int i)
		{
			VocabularyItem item = this._items[i];
			if (item.Type != CellType.Number)
				return null;

			return this._decimals[item.Index];
		}

		public bool? GetBoolean(int i)
		{
			VocabularyItem item = this._items[i];
			if (item.Type != CellType.Boolean)
				return null;

			// Boolean keeps no separate storage: index 1 means true, any other index false.
			return item.Index == 1;
		}

		public Nothing GetNothing(int i)
		{
			VocabularyItem item = this._items[i];
			if (item.Type != CellType.Nothing)
				return null;

			return Nothing.Instance;
		}

		public CellType GetType(int i)
		{
			return this._items[i].Type;
		}
	}
}
