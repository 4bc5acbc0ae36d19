namespace Solriren.Data.Enums;
/// <summary>
/// This file defines all user roles.
/// </summary>
public enum UserRoles
{
    /// <summary>
    /// Value 0. Appending new roles after it leaves this value unchanged.
    /// </summary>
    SystemAdministrator
}
