/*
 * Selects how GetCraftCount sizes a craft: a fixed count, one stack, or all that can be afforded.
 */
namespace CraftMore
{
    internal enum CraftMode { Count, Stack, All }
}
