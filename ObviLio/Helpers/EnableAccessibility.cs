/*
 * Declares a parameterless, void delegate type named EnableAccessibility.
 */
namespace ObviLio.Helpers
{
    public delegate void EnableAccessibility();
}
