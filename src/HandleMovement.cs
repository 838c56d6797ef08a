/*
 * Handle drag directions: along up, right or forward, or within a plane.
 */
namespace TeldaLin
{
    public enum HandleMovement { Up, Right, Forward, Plane }
}
