namespace Solriren.Shared.Models
{
    /// <summary>
    /// A fault at a position: a gateway system error or a spray nozzle error.
    /// </summary>
    public class Error
    {
        public string ErrorCode { get; set; }

        public string Description { get; set; }

        public Position Position { get; set; }

        public ErrorType ErrorType { get; set; }
    }

    public enum ErrorType
    {
        System,
        SprayNozzle,
    }

    public class Position
    {
        public int X { get; set; }

        public int Y { get; set; }
    }

    public class BoundingBox
    {
        public Position LowerLeftCorner { get; set; }

        public Position UpperRightCorner { get; set; }
    }

    public class ClosestErrors
    {
        public Error SprayNozzleError { get; set; }

        public Error SystemError { get; set; }
    }
}
