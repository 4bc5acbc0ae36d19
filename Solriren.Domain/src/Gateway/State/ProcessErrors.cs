/*
 * Process error codes with explicit values: 0 to 3, then 16 to 22 and 24 to 27, leaving 23 unused.
 */
using System.Text.Json.Serialization;

namespace Solriren.Domain.Gateway.State
{
    public enum ProcessErrors
    {
        PROCESS_VCM_MEM = 0,
        PROCESS_NOZ_MEM = 1,
        PROCESS_NOZ_MAX = 2,
        PROCESS_SYS_MEM = 3,
        PROCESS_PUMP_SEAL = 16,
        PROCESS_CTRL_DUTY_ZERO = 17,
        PROCESS_LOW_PRESS = 18,
        PROCESS_FLOW_PERCENT = 19,
        PROCESS_TRANSPARENT_FLOW = 20,
        PROCESS_LOW_FLOW_RS = 21,
        PROCESS_PUMP_SPEED = 22,
        PROCESS_PLUG_STRAINER = 24,
        PROCESS_EMPTY_TANK = 25,
        PROCESS_FLOAT = 26,
        PROCESS_FLOAT2 = 27,
    }
}
