/*
 * Editor tools: move, rotate, scale, create or view, numbered 0 to 4.
 */
namespace TeldaLin
{
    public enum EditMode {MOVE, ROTATE, SCALE, CREATE, VIEW}
}
