/*
 * Navigation and communications error codes with explicit, non-contiguous values between 0 and 29.
 * Values such as 6, 7, 12 and 14 have no member.
 */
using System.Text.Json.Serialization;

namespace Solriren.Domain.Gateway.State
{
    public enum NavAndCommunicationsErrors
    {
        COMM_NO_CAN = 0,
        COMM_NO_CAN_GPS = 1,
        COMM_NO_CAN_LAT_LON = 2,
        COMM_NO_CAN_COG_SOG = 3,
        COMM_NO_VT = 4,
        COMM_NO_TC = 5,
        COMM_NO_UART = 8,
        COMM_NO_GPS = 9,
        COMM_NO_GGA = 10,
        COMM_NO_VTG = 11,
        COMM_NO_TUVR = 13,
        COMM_NO_ETHERNET = 16,
        COMM_NO_WIFI = 20,
        COMM_I2C_ACCEL_INIT = 24,
        COMM_I2C_ACCEL_RD = 25,
        COMM_I2C_COMPASS_INIT = 26,
        COMM_I2C_COMPASS_RD = 27,
        COMM_I2C_GYRO_INIT = 28,
        COMM_I2C_GYRO_RD = 29,
    }
}
