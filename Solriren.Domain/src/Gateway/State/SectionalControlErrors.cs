/*
 * Sectional control error codes in four blocks of eight: servo short 0–7, servo open 8–15, low
 * pressure 16–23 and high pressure 24–31.
 */
using System.Text.Json.Serialization;

namespace Solriren.Domain.Gateway.State
{
    public enum SectionalControlErrors
    {
        /// <summary>
        /// Within a block the suffix equals the value minus the block start, so SECT_PRESS_LOW3 is
        /// 16 + 3 = 19.
        /// </summary>
        SECT_SERVO_SHORT0 = 0,
        SECT_SERVO_SHORT1 = 1,
        SECT_SERVO_SHORT2 = 2,
        SECT_SERVO_SHORT3 = 3,
        SECT_SERVO_SHORT4 = 4,
        SECT_SERVO_SHORT5 = 5,
        SECT_SERVO_SHORT6 = 6,
        SECT_SERVO_SHORT7 = 7,
        SECT_SERVO_OPEN0 = 8,
        SECT_SERVO_OPEN1 = 9,
        SECT_SERVO_OPEN2 = 10,
        SECT_SERVO_OPEN3 = 11,
        SECT_SERVO_OPEN4 = 12,
        SECT_SERVO_OPEN5 = 13,
        SECT_SERVO_OPEN6 = 14,
        SECT_SERVO_OPEN7 = 15,
        SECT_PRESS_LOW0 = 16,
        SECT_PRESS_LOW1 = 17,
        SECT_PRESS_LOW2 = 18,
        SECT_PRESS_LOW3 = 19,
        SECT_PRESS_LOW4 = 20,
        SECT_PRESS_LOW5 = 21,
        SECT_PRESS_LOW6 = 22,
        SECT_PRESS_LOW7 = 23,
        SECT_PRESS_HIGH0 = 24,
        SECT_PRESS_HIGH1 = 25,
        SECT_PRESS_HIGH2 = 26,
        SECT_PRESS_HIGH3 = 27,
        SECT_PRESS_HIGH4 = 28,
        SECT_PRESS_HIGH5 = 29,
        SECT_PRESS_HIGH6 = 30,
        SECT_PRESS_HIGH7 = 31,
    }
}
