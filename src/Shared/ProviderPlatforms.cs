/*
 * Lists the database platforms a provider can target; SQLite is the only member.
 */
namespace Quest.Shared
{
    public enum ProviderPlatforms
    {
        SQLite
    }
}
