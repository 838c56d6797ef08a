/*
 * Top-level scene modes, from None and MainMenu to the editor and race variants.
 */
namespace TeldaLin
{
    public enum SceneMode {None, MainMenu, Editor, LocalTimeRace, OnlineTimeRace, MultiPlayerRaceHost, MultiPlayerRaceJoin}
}
