/*
 * Replaces three game rules with Harmony prefixes: which units may purge a religion, which units
 * may enter foreign territory, and when a team wins, including a victory of type VICTORY_RELIGION
 * won by spreading a state religion. ReligionVictoryClass is the mod entry point: Initialize
 * builds a Harmony instance under one id and applies the annotated patches, and Shutdown removes
 * what that id registered. Each Prefix works out the answer itself, sets __result where it
 * decides, and returns false on every path, so Harmony skips the game's own method. The patch
 * classes share no state and read the game only through their instance argument.
 */
using HarmonyLib;
using Mohawk.SystemCore;
using System;
using TenCrowns.AppCore;
using TenCrowns.GameCore;
using UnityEngine;

namespace ReligionVictory
{
    public class ReligionVictoryClass : ModEntryPointAdapter
    {
        /// <summary>
        /// Initialize and Shutdown both use this id, so unpatching removes only the patches this
        /// mod registered.
        /// </summary>
        public const string MY_HARMONY_ID = "modauthor.ReligionVictory.patch";
        /// <summary>
        /// Stays null until Initialize runs, so Shutdown expects Initialize to have been called
        /// first.
        /// </summary>
        public Harmony harmony;

        public override void Initialize(ModSettings modSettings)
        {
            harmony = new Harmony(MY_HARMONY_ID);
            // Scans the calling assembly for classes carrying [HarmonyPatch] attributes and
            // applies them.
            harmony.PatchAll();
        }

        public override void Shutdown()
        {
            // Passing the id limits removal to this instance's patches and leaves patches from
            // other mods on the same methods.
            harmony.UnpatchAll(MY_HARMONY_ID);
        }
    }

    /// <summary>
    /// The Type[] attribute picks the overload taking (Tile, ReligionType, bool), so other
    /// overloads stay unpatched.
    /// </summary>
    [HarmonyPatch(typeof(Unit), "canPurgeReligion")]
    [HarmonyPatch(new Type[] { typeof(Tile), typeof(ReligionType), typeof(bool) })]
    public class PatchReligionVictoryClassPurgeReligion
    {
        // Harmony binds parameters by name, so these must match the original's names. The checks
        // run in order and the first failure ends the call. When bTestEnabled is false, the
        // usability and cost checks are skipped.
        static bool Prefix(ref bool __result, Unit __instance, Tile pTile, ReligionType eReligion, bool bTestEnabled = true)
        {
            using (new UnityProfileScope("Unit.canPurgeReligion"))
            {
                // A unit whose info names no religion to spread can never purge.
                if (__instance.info().meSpreadReligion == ReligionType.NONE)
                {
                    __result = false;
                    return false;
                }
                // A unit may not purge the religion it spreads, its owner's state religion, or a
                // pagan religion.
                if (eReligion == __instance.info().meSpreadReligion)
                {
                    __result = false;
                    return false;
                }
                if (eReligion == __instance.player().getStateReligion())
                {
                    __result = false;
                    return false;
                }
                if (__instance.game().isPaganReligion(eReligion))
                {
                    __result = false;
                    return false;
                }
                // The tile must lie inside some city's territory, and that city must allow the
                // religion to be removed.
                City pCity = pTile.cityTerritory();
                if (pCity == null)
                {
                    __result = false;
                    return false;
                }
                if (!pCity.canRemoveReligion(eReligion))
                {
                    __result = false;
                    return false;
                }
                // The owning player must also have unlocked religion purging.
                if (!__instance.player().isPurgeReligionsUnlock())
                {
                    __result = false;
                    return false;
                }
                if (bTestEnabled)
                {
                    if (!__instance.canUseUnit(__instance.player(), true))
                    {
                        __result = false;
                        return false;
                    }
                    // The action cost is taken from Globals.UNIT_PURGE_COST.
                    if (!__instance.canAct(__instance.player(), __instance.game().infos().Globals.UNIT_PURGE_COST, false, false))
                    {
                        return false;
                    }
                }
                // Reached only after every check has passed.
                __result = true;
                return false;
            }
        }

        // Declared inside the purge patch class, but it targets Tile.canEnterTerritory and the
        // overload with these five parameter types.
        [HarmonyPatch(typeof(Tile), "canEnterTerritory")]
        [HarmonyPatch(new Type[] { typeof(UnitType), typeof(PlayerType), typeof(TribeType), typeof(PlayerType), typeof(TribeType) })]
        public class PatchReligionVictoryClassEnterTerritory
        {
            // The rules run in order, and the first rule that applies decides the result.
            static bool Prefix(ref bool __result, Tile __instance, UnitType eUnit, PlayerType ePlayerUnit, TribeType eTribeUnit, PlayerType ePlayerTile, TribeType eTribeTile)
            {
                {
                    // A tile with neither a player nor a tribe owner is open to every unit.
                    if (ePlayerTile == PlayerType.NONE && eTribeTile == TribeType.NONE)
                    {
                        __result = true;
                        return false;
                    }
                    // Any unit whose info marks it religious may enter every territory, whatever
                    // the diplomacy.
                    if (__instance.infos().unit(eUnit).mbReligious)
                    {
                        __result = true;
                        return false;
                    }
                    if (ePlayerUnit != PlayerType.NONE)
                    {
                        // If a player on the unit's team sees this tile as captured, that player
                        // counts as the owner and the tribe owner is dropped.
                        PlayerType eVisibleCapturePlayer = __instance.getVisibleCapturePlayer(__instance.game().player(ePlayerUnit).getTeam());
                        if (eVisibleCapturePlayer != PlayerType.NONE)
                        {
                            ePlayerTile = eVisibleCapturePlayer;
                            eTribeTile = TribeType.NONE;
                        }
                    }
                    // Missing players map to TeamType.NONE. For example, a tribe unit with no
                    // player entering a tribe-held tile gets NONE for both teams, so the equality
                    // test lets it in.
                    TeamType eTeamA = (ePlayerUnit != PlayerType.NONE) ? __instance.game().player(ePlayerUnit).getTeam() : TeamType.NONE;
                    TeamType eTeamB = (ePlayerTile != PlayerType.NONE) ? __instance.game().player(ePlayerTile).getTeam() : TeamType.NONE;
                    if (eTeamA == eTeamB)
                    {
                        __result = true;
                        return false;
                    }
                    // Units may enter the territory of anyone they are hostile to.
                    if (__instance.game().isHostile(eTeamA, eTribeUnit, eTeamB, eTribeTile))
                    {
                        __result = true;
                        return false;
                    }
                    if (ePlayerUnit != PlayerType.NONE)
                    {
                        // A unit type the player has a hide unlock for may enter regardless of
                        // diplomacy.
                        if (__instance.game().player(ePlayerUnit).isHideUnitUnlock(eUnit))
                        {
                            __result = true;
                            return false;
                        }
                    }
                    InfoDiplomacy infoDiplomacy = __instance.infos().diplomacy(__instance.game().getDiplomacy(eTeamA, eTribeUnit, eTeamB, eTribeTile));
                    // Caravans enter unless the diplomacy between the two sides is hostile; every
                    // other unit needs peace.
                    __result = __instance.infos().unit(eUnit).mbCaravan ? !infoDiplomacy.mbHostile : infoDiplomacy.mbPeace;
                    return false;
                }
            }
        }

        [HarmonyPatch(typeof(Game), "checkVictory")]
        [HarmonyPatch(new Type[] { typeof(VictoryType), typeof(TeamType), typeof(int) })]
        public class PatchReligionVictoryClassCheckVictory
        {
            // Every test that fails sets a false result. iMarginPercent is fed into the VP total
            // and into the ambition counts.
            static bool Prefix(ref bool __result, Game __instance, VictoryType eVictory, TeamType eTeam, int iMarginPercent = 0)
            {
                using (new UnityProfileScope("Game.checkVictory"))
                {
                    if (!__instance.isVictoryEnabled(eVictory))
                    {
                        __result = false;
                        return false;
                    }
                    if (!__instance.isTeamAlive(eTeam))
                    {
                        __result = false;
                        return false;
                    }
                    // No victory is possible on turn 1 or earlier.
                    if (__instance.getTurn() <= 1)
                    {
                        __result = false;
                        return false;
                    }
                    InfoVictory pInfo = __instance.infos().victory(eVictory);
                    int iVP = __instance.countTeamVPs(eTeam);
                    // Both the VP check and the opponent-cap check below use this margin-adjusted
                    // value.
                    iVP = __instance.infos().utils().modify(iVP, iMarginPercent, false);
                    if (pInfo.mbConquest)
                    {
                        if (__instance.getNumTeamsInt() == 1)
                        {
                            __result = false;
                            return false;
                        }
                        // Any other team that is alive, has not surrendered and is not a human
                        // team allied to eTeam blocks a conquest win.
                        for (TeamType eLoopTeam = 0; eLoopTeam < __instance.getNumTeams(); eLoopTeam++)
                        {
                            if (eTeam == eLoopTeam || !__instance.isTeamAlive(eLoopTeam) || __instance.isTeamSurrendered(eLoopTeam) || (__instance.getTeamAlliance(eLoopTeam) == eTeam && __instance.isTeamHuman(eLoopTeam)))
                            {
                                continue;
                            }
                            __result = false;
                            return false;
                        }
                    }
                    if (pInfo.mbAmbitions)
                    {
                        bool bAmbitionsFinished = false;
                        // One player on the team reaching MAX_AMBITIONS finished ambitions is
                        // enough for the whole team.
                        for (PlayerType ePlayer = 0; ePlayer < __instance.getNumPlayers(); ePlayer++)
                        {
                            if (__instance.player(ePlayer).getTeam() == eTeam)
                            {
                                int iNumFinished = __instance.player(ePlayer).countAmbitionsFinished();
                                iNumFinished = __instance.infos().utils().modify(iNumFinished, iMarginPercent, false);
                                if (iNumFinished >= __instance.infos().Globals.MAX_AMBITIONS)
                                {
                                    bAmbitionsFinished = true;
                                }
                            }
                        }
                        if (!bAmbitionsFinished)
                        {
                            __result = false;
                            return false;
                        }
                    }
                    // The comparison is done in integers. For example, with getVPToWin() = 100 and
                    // miPercentVP = 50, an iVP of 49 gives 4900 < 5000 and fails, while 50 passes.
                    if (pInfo.miPercentVP != 0 && iVP * 100 < __instance.getVPToWin() * pInfo.miPercentVP)
                    {
                        __result = false;
                        return false;
                    }
                    // This caps opponents' scores relative to eTeam. For example, with a percent
                    // of 50 and iVP = 40, any live opponent above 20 VP blocks the win.
                    if (pInfo.miOpponentMaxPointPercent != 0)
                    {
                        if (__instance.getNumTeamsInt() == 1)
                        {
                            __result = false;
                            return false;
                        }
                        // Only human teams can win a victory with an opponent cap.
                        if (!__instance.isTeamHuman(eTeam))
                        {
                            __result = false;
                            return false;
                        }
                        for (TeamType eLoopTeam = 0; eLoopTeam < __instance.getNumTeams(); eLoopTeam++)
                        {
                            if (__instance.isTeamAlive(eLoopTeam) && eTeam != eLoopTeam && __instance.countTeamVPs(eLoopTeam) * 100 > iVP * pInfo.miOpponentMaxPointPercent)
                            {
                                __result = false;
                                return false;
                            }
                        }
                    }
                    // This victory is recognised by its type, which no language changes. It always
                    // returns here, so miMinTurns is never applied to it.
                    if (pInfo.mzType == "VICTORY_RELIGION")
                    {
                        Debug.Log("Inside religious victoy check");
                        // Each player on the team with a state religion and at least one holy city
                        // is tested in turn. The first one to pass the threshold wins it for the
                        // team.
                        for (PlayerType ePlayer = 0; ePlayer < __instance.getNumPlayers(); ePlayer++)
                        {
                            if (__instance.player(ePlayer).getTeam() == eTeam && __instance.player(ePlayer).hasStateReligion() && __instance.player(ePlayer).countHolyCities() > 0)
                            {
                                ReligionType eState = __instance.player(ePlayer).getStateReligion();
                                bool shouldCount = false;
                                // countHolyCities alone is not enough: the player must own a city
                                // that is the holy city of its own state religion.
                                foreach (City city in __instance.getCities())
                                {
                                    if (city.isReligionHolyCity(eState))
                                    {
                                        if(city.player() == __instance.player(ePlayer))
                                        {
                                            Debug.Log("Holy City found in " + city.getName());
                                            shouldCount = true;
                                        }
                                    }
                                }
                                if (shouldCount)
                                {
                                    int iNumReligionCities = 0;
                                    // Cities of every player count toward the total, not just the
                                    // cities of this team.
                                    for (PlayerType eOther = 0; eOther < __instance.getNumPlayers(); eOther++)
                                    {
                                        iNumReligionCities += __instance.player(eOther).countReligionCities(eState);
                                    }
                                    Debug.Log("Progress: " + iNumReligionCities.ToString() + " / " + __instance.getNumCities().ToString());
                                    // The threshold is 75% of all cities, computed as a double and
                                    // without iMarginPercent. With 20 cities, 15 are enough; with
                                    // 21 cities, 15.75 means 16 are needed.
                                    if (__instance.getNumCities() * 0.75 <= iNumReligionCities)
                                    {
                                        __result = true;
                                        return false;
                                    }
                                }
                            }
                        }
                        // No player on the team met the religious condition.
                        __result = false;
                        return false;
                    }
                    // The minimum turn count applies only to victories that reach this point.
                    if (pInfo.miMinTurns != 0 && __instance.getTurn() < pInfo.miMinTurns)
                    {
                        __result = false;
                        return false;
                    }
                    // All conditions that apply to this victory type are met.
                    __result = true;
                    return false;
                }
            }
        }
    }
}
