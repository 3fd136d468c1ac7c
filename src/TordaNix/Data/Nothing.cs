namespace TordaNix.Data
{
	/// <summary>
	/// The value of a Nothing cell; it carries no data, so one shared instance serves all.
	/// </summary>
	public class Nothing
	{
		public static readonly Nothing Instance = new Nothing();

		private Nothing() { }
	}
}
