/*
 * Two choices for which duplicate attribute to keep: first or last.
 */
namespace Sellano.Common
{
    public enum DuplicateAttributeRemovalOptions
    {
        KeepFirstAppearance,
        KeepLastAppearance
    }
}
