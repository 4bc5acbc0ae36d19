/*
 * Converts a log event whose properties hold an error type, error code and east/north position
 * into an Error. It returns null when any of those four keys is missing.
 */
using Solriren.Shared.Attributes;
using Solriren.Shared.Models;

using System;

namespace Solriren.Domain.Extensions
{
    [UnitTestCoverageExclude("Deferred")]
    public static class LogEventExtensions
    {
        public static Error ToError(this LogEvent logEvent)
        {
            if(logEvent.Properties.Keys.Contains("ErrorType") && logEvent.Properties.Keys.Contains("ErrorCode") && logEvent.Properties.Keys.Contains("FusionPositionEast") && logEvent.Properties.Keys.Contains("FusionPositionNorth"))
            { 
                ErrorType errorType;
                // If the text names no ErrorType member, TryParse leaves errorType at the enum's
                // default value instead of failing.
                Enum.TryParse(logEvent.Properties["ErrorType"].ToString(), out errorType);

                // East becomes X and north becomes Y, and int.Parse throws if either is not
                // integer text. A missing Description gives null.
                return new Error
                {
                    ErrorCode = logEvent.Properties["ErrorCode"].ToString(),
                    Description = logEvent.Properties.TryGetValue("Description", out var description) ? description?.ToString() : null,
                    Position = new Position
                    {
                        X = int.Parse(logEvent.Properties["FusionPositionEast"].ToString()),
                        Y = int.Parse(logEvent.Properties["FusionPositionNorth"].ToString())
                    },
                    ErrorType = errorType
                };
            }
            else
            { 
                return null;
            }
        }
    }
}
