/*
 * Settings class that declares no members, so binding it carries no values.
 */
namespace Solriren.Data.Settings
{
    public class DataSettings
    {

    }
}
