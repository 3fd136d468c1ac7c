namespace TordaNix.Data
{
    /// <summary>
    /// The integer values are explicit, so code that stores or compares them as numbers depends on
    /// these exact values.
    /// </summary>
    public enum CellType : int
    {
        /// <summary>
        /// Number
        /// </summary>
        Number = 0,
        /// <summary>
        /// Text
        /// </summary>
        Text = 1,
        /// <summary>
        /// Boolean
        /// </summary>
        Boolean = 2,
        /// <summary>
        /// Marks a cell that holds no value, which is different from an Error cell.
        /// </summary>
        Nothing = 3,
        /// <summary>
        /// Represents error value
        /// </summary>
        Error = 4,
    }
}

namespace TordaNix.Drivers
{
    using System.Threading.Tasks;

    using TordaNix.Data;

    /// <summary>
    /// Generic interface for data import drivers
    /// </summary>
    public interface IImportDriver
    {
        /// <summary>
        /// Executes import per configuration and returns the resulting datasets.
        /// </summary>
        /// <param name="config">Connection and query configuration</param>
        Task<IDataset[]> ImportAsync(ImportConfig config);
    }
}
