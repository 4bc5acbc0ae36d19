namespace Solriren.Shared.Interfaces
{
    /// <summary>
    /// Interface that provides a `Id` property for other classes
    /// to comply to.
    /// </summary>
    /// <typeparam name="T">Type for the `Id` of the class implementing the interface.</typeparam>
    public interface IIdentifiable<T>
    {
        /// <summary>
        /// Gets or sets Id for classes which implement interface (unique Id).
        /// </summary>
        T Id { get; set; }
    }
}
