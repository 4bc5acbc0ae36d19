/*
 * Hub core error codes with explicit values from 0 to 31, leaving 3 to 10 unused.
 */
using System.Text.Json.Serialization;

namespace Solriren.Domain.Gateway.State
{
    public enum HubCoreErrors
    {
        CORE_BOR = 0,
        CORE_WDR = 1,
        CORE_LPR = 2,
        CORE_FLASH_WR = 11,
        CORE_SPI_FLASH_RD = 12,
        CORE_SPI_FLASH_WR = 13,
        CORE_I2C_EEPROM_RD = 14,
        CORE_I2C_EEPROM_WR = 15,
        /// <summary>
        /// The sixteen drop codes run from 16 to 31, so each suffix equals the value minus 16; for
        /// example, CORE_SPI_DROP5 is 21.
        /// </summary>
        CORE_SPI_DROP0 = 16,
        CORE_SPI_DROP1 = 17,
        CORE_SPI_DROP2 = 18,
        CORE_SPI_DROP3 = 19,
        CORE_SPI_DROP4 = 20,
        CORE_SPI_DROP5 = 21,
        CORE_SPI_DROP6 = 22,
        CORE_SPI_DROP7 = 23,
        CORE_SPI_DROP8 = 24,
        CORE_SPI_DROP9 = 25,
        CORE_SPI_DROP10 = 26,
        CORE_SPI_DROP11 = 27,
        CORE_SPI_DROP12 = 28,
        CORE_SPI_DROP13 = 29,
        CORE_SPI_DROP14 = 30,
        CORE_SPI_DROP15 = 31,
    }
}
