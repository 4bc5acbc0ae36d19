/*
 * Sensor and actuator error codes with values 0 to 3 and 16 to 19, leaving 4 to 15 unused.
 */
using System.Text.Json.Serialization;

namespace Solriren.Domain.Gateway.State
{
    public enum SensorActuatorErrors
    {
        SENS_SERVO_SHORT = 0,
        SENS_SERVO_OPEN = 1,
        SENS_FMETER_SHORT = 2,
        SENS_FMETER_OPEN = 3,
        SENS_PRESS1_LOW = 16,
        SENS_PRESS1_HIGH = 17,
        SENS_PRESS2_LOW = 18,
        SENS_PRESS2_HIGH = 19,
    }
}
