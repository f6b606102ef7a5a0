/*
 * Ranks severity with WARNING fixed at 0 and ERROR implicitly 1.
 */
namespace ZaldaNor.Packages.Response.CommandResponses
{
    public enum SEVERITY
    {
        WARNING = 0,
        ERROR
    }
}
