/*
 * Editing granularity: whole objects, their elements, or view only, numbered 0 to 2.
 */
namespace TeldaLin
{
    public enum EditLevel { Object, Element, View }
}
