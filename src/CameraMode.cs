/*
 * Camera interaction modes: none, orbit, pan or look, numbered 0 to 3.
 */
namespace TeldaLin
{
    public enum CameraMode {NONE, ORBIT, PAN, LOOK}
}
