/*
 * Element kind being edited: vertex, edge or face, numbered 0 to 2.
 */
namespace TeldaLin
{
    public enum ElementMode { Vertex, Edge, Face }
}
