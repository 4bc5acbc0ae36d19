/*
 * Drop error codes in two blocks of sixteen: power shorts from 0 to 15 and CAN failures from 16 to
 * 31.
 */
using System.Text.Json.Serialization;

namespace Solriren.Domain.Gateway.State
{
    public enum VcmDropErrors
    {
         /// <summary>
         /// A power short's suffix equals its value.
         /// </summary>
         DROP_PWR_SHORT0 = 0,
         DROP_PWR_SHORT1 = 1,
         DROP_PWR_SHORT2 = 2,
         DROP_PWR_SHORT3 = 3,
         DROP_PWR_SHORT4 = 4,
         DROP_PWR_SHORT5 = 5,
         DROP_PWR_SHORT6 = 6,
         DROP_PWR_SHORT7 = 7,
         DROP_PWR_SHORT8 = 8,
         DROP_PWR_SHORT9 = 9,
         DROP_PWR_SHORT10 = 10,
         DROP_PWR_SHORT11 = 11,
         DROP_PWR_SHORT12 = 12,
         DROP_PWR_SHORT13 = 13,
         DROP_PWR_SHORT14 = 14,
         DROP_PWR_SHORT15 = 15,

         /// <summary>
         /// A CAN failure's suffix is its value minus 16, so DROP_CAN_FAIL9 is 25.
         /// </summary>
         DROP_CAN_FAIL0 = 16,
         DROP_CAN_FAIL1 = 17,
         DROP_CAN_FAIL2 = 18,
         DROP_CAN_FAIL3 = 19,
         DROP_CAN_FAIL4 = 20,
         DROP_CAN_FAIL5 = 21,
         DROP_CAN_FAIL6 = 22,
         DROP_CAN_FAIL7 = 23,
         DROP_CAN_FAIL8 = 24,
         DROP_CAN_FAIL9 = 25,
         DROP_CAN_FAIL10 = 26,
         DROP_CAN_FAIL11 = 27,
         DROP_CAN_FAIL12 = 28,
         DROP_CAN_FAIL13 = 29,
         DROP_CAN_FAIL14 = 30,
         DROP_CAN_FAIL15 = 31,
    }
}
