namespace TordaNix.Data
{
	/// <summary>
	/// One distinct value of a vocabulary: its cell type and where its value is found (see Vocabulary).
	/// </summary>
	internal struct VocabularyItem
	{
		public CellType Type { get; }

		public int Index { get; }

		public VocabularyItem(CellType type, int index)
		{
			this.Type = type;
			this.Index = index;
		}
	}
}
