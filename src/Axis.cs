/*
 * Flag bits, so axes combine: X | Z equals 5, and None is 0.
 */
using System;
namespace TeldaLin
{
    [Flags]
    public enum Axis { None = 0, X = 1, Y = 2, Z = 4 }
}
