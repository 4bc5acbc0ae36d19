/*
 * A settings type that holds nothing and has only an empty parameterless constructor.
 */
namespace Solriren.Domain.Settings;

public class DomainSettings
{
    public DomainSettings()
    {
    }
}
