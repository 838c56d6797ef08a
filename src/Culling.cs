/*
 * Face culling choices with values 1, 2 and 4 and no zero member.
 */
namespace TeldaLin
{
    public enum Culling { Back = 1, Front = 2, FrontBack = 4 }
}
