#!/usr/bin/env bash
# Builds the game with its host program and starts it in the main menu. The user's actions come from
# standard input, one a line (see README.md); the screen goes to standard output, the game's log to
# standard error. TELDALIN_DATA names the folder of the player's data (default ~/.local/share/TeldaLin).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build example/Example.csproj -nologo -v q -clp:ErrorsOnly >&2
exec dotnet run --no-build --project example/Example.csproj
