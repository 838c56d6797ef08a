/*
 * Path classification: Null, File or Directory, numbered 0 to 2.
 */
namespace TeldaLin
{
    public enum PathType { Null, File, Directory }
}
