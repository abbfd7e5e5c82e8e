/*
 * Runs the mod under xUnit against a small game built by hand, with a fresh World for each test.
 * Loading checks that Initialize patches the three rule methods with Harmony and that Shutdown
 * removes only the mod's own patches. Rules loads the mod in its constructor and unloads it in
 * Dispose, so each test calls the patched methods directly. The Theory cases start from a state
 * that passes and change a little of it, named by the case string.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using TenCrowns.AppCore;
using TenCrowns.GameCore;
using Xunit;

// Harmony's patches are process-wide, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReligionVictory.Tests
{
    /// <summary>
    /// A small game in the stand-in: players 0, 1 and 2 on teams 0, 1 and 2, and player 3 on team 0
    /// with no state religion. Player 0's state religion is 0; the missionary spreads 1; 2 is pagan.
    /// </summary>
    public class World
    {
        /// <summary>
        /// These values are positions in the Infos lists filled below, so the order of the entries
        /// there must match them.
        /// </summary>
        protected const ReligionType STATE = 0, SPREAD = (ReligionType)1, PAGAN = (ReligionType)2, FOREIGN = (ReligionType)3;
        protected const UnitType MISSIONARY = 0, CARAVAN = (UnitType)1, WARRIOR = (UnitType)2;
        protected const VictoryType RELIGIOUS = 0, POINTS = (VictoryType)1;
        protected const PlayerType P0 = 0, P1 = (PlayerType)1;
        protected const TeamType T0 = 0, T1 = (TeamType)1, T2 = (TeamType)2;
        /// <summary>
        /// Turn 5 is past turn 1 but below the ten minimum turns used in the victory tests. With
        /// 100 VP to win, VP counts read as percents.
        /// </summary>
        protected readonly Game game = new Game { miTurn = 5, miVPToWin = 100 };
        protected readonly Unit unit;
        protected readonly Tile tile;

        public World()
        {
            Infos infos = game.infos();
            // Type 0 is religious and spreads religion 1, type 1 is a caravan, and type 2 is
            // neither, which makes it the plain unit of the entry tests.
            infos.maUnits.AddRange(new[] { new InfoUnit { meSpreadReligion = SPREAD, mbReligious = true }, new InfoUnit { mbCaravan = true }, new InfoUnit() });
            // Diplomacy 0, the game's, is neither peace nor hostile.
            infos.maDiplomacies.AddRange(new[] { new InfoDiplomacy(), new InfoDiplomacy { mbPeace = true }, new InfoDiplomacy { mbHostile = true } });
            infos.maVictories.Add(new InfoVictory { mzType = "VICTORY_RELIGION", miMinTurns = 10 });
            infos.maVictories.Add(new InfoVictory());
            infos.Globals.MAX_AMBITIONS = 10;
            game.maEnabledVictories.UnionWith(new[] { RELIGIOUS, POINTS });
            game.maPaganReligions.Add(PAGAN);
            // Team 0 appears twice, so player 3 shares team 0 with player 0, and getNumTeamsInt
            // gives 3.
            foreach (TeamType eTeam in new[] { T0, T1, T2, T0 })
            {
                // Every player starts with the purge unlock, so the case that tests the unlock has
                // to clear it.
                game.maPlayers.Add(new Player { mGame = game, meTeam = eTeam, mbPurgeReligionsUnlock = true });
            }
            game.player(P0).meStateReligion = STATE;
            // Ten cities, owned by players 0, 1 and 2 in turn. City 0 is the holy city of religion 0,
            // city 3 that of religion 3.
            for (int i = 0; i < 10; i++)
            {
                // i % 3 never reaches 3, so player 3 owns no city, and player 0 owns cities 0, 3,
                // 6 and 9. Every city starts with religions 1, 2 and 3 but not 0.
                game.maCities.Add(new City { mPlayer = game.maPlayers[i % 3], mzName = "City " + i, maReligions = { SPREAD, PAGAN, FOREIGN } });
            }
            game.maCities[0].maHolyReligions.Add(STATE);
            game.maCities[3].maHolyReligions.Add(FOREIGN);
            // The unit's type stays at its default 0, the missionary.
            unit = new Unit { mGame = game, mPlayer = game.player(P0) };
            // City 1 belongs to player 1 on team 1, a rival of the unit's team 0.
            tile = new Tile { mGame = game, mCityTerritory = game.maCities[1] };
        }

        /// <summary>
        /// The acting side is always player 0 with no tribe. The tile's owner defaults to player 1,
        /// and PlayerType.NONE leaves it unowned.
        /// </summary>
        protected bool Enters(UnitType eUnit, PlayerType eOwner = P1) => tile.canEnterTerritory(eUnit, P0, TribeType.NONE, eOwner, TribeType.NONE);
    }

    public class Loading : World
    {
        static readonly MethodBase[] rules = { AccessTools.Method(typeof(Unit), "canPurgeReligion"), AccessTools.Method(typeof(Tile), "canEnterTerritory"), AccessTools.Method(typeof(Game), "checkVictory") };
        static int otherModCalls;
        static void OtherModPostfix() => otherModCalls++;
        /// <summary>
        /// Harmony gives null patch info for a method that was never patched, so the owners fall
        /// back to an empty list.
        /// </summary>
        static IEnumerable<string> Owners(MethodBase method) => (IEnumerable<string>)Harmony.GetPatchInfo(method)?.Owners ?? new string[0];

        [Fact]
        public void InitializePatchesEveryRuleAndShutdownRemovesOnlyItsOwnPatches()
        {
            ReligionVictoryClass mod = new ReligionVictoryClass();
            Harmony other = new Harmony("another.mod");
            // Before Initialize, the unpatched method answers false.
            Assert.False(Enters(MISSIONARY));
            mod.Initialize(new ModSettings());
            try
            {
                Assert.True(Enters(MISSIONARY));
                Assert.All(rules, method => Assert.Contains(ReligionVictoryClass.MY_HARMONY_ID, Owners(method)));
                // A second Harmony id also patches the territory rule, so the test can check that
                // Shutdown leaves that patch in place.
                other.Patch(rules[1], postfix: new HarmonyMethod(typeof(Loading), nameof(OtherModPostfix)));
            }
            finally
            {
                // Harmony patches outlive the test, so a failed assertion without this finally
                // would leave the mod patched for every later test.
                mod.Shutdown();
            }
            // The counter is static, so it is reset here to count only the one call that follows.
            otherModCalls = 0;
            Assert.False(Enters(MISSIONARY));
            // The other mod's postfix still runs while the rule answers false again, which shows
            // that Shutdown removed only the mod's own patch.
            Assert.Equal(1, otherModCalls);
            Assert.All(rules, method => Assert.DoesNotContain(ReligionVictoryClass.MY_HARMONY_ID, Owners(method)));
            // Leaves later tests with no foreign patch.
            other.UnpatchAll("another.mod");
        }
    }

    /// <summary>The mod loaded as the game loads it, before each test, and unloaded after it.</summary>
    public class Rules : World, System.IDisposable
    {
        readonly ReligionVictoryClass mod = new ReligionVictoryClass();

        /// <summary>
        /// xUnit builds a new instance for each test, so each one gets a fresh World with freshly
        /// patched rules, and Dispose unpatches them afterwards.
        /// </summary>
        public Rules() => mod.Initialize(new ModSettings());
        public void Dispose() => mod.Shutdown();

        [Fact]
        public void MissionaryPurgesForeignReligionFromCityTerritory()
        {
            // A missionary of player 0 stands in rival city 1, which holds religion 3: neither the
            // religion it spreads, nor the state religion, nor a pagan one.
            Assert.True(unit.canPurgeReligion(tile, FOREIGN));
            // Both readiness flags are cleared, so either check alone is enough to refuse.
            unit.mbUsable = unit.mbCanAct = false;
            Assert.False(unit.canPurgeReligion(tile, FOREIGN));
            // Without bTestEnabled the unit's readiness is not tested.
            Assert.True(unit.canPurgeReligion(tile, FOREIGN, false));
        }

        [Theory]
        [InlineData("no spread religion")]
        [InlineData("its own religion")]
        [InlineData("state religion")]
        [InlineData("pagan religion")]
        [InlineData("no city territory")]
        [InlineData("city cannot remove it")]
        [InlineData("purge not unlocked")]
        [InlineData("unit not usable")]
        [InlineData("unit cannot act")]
        public void PurgeIsRefused(string reason)
        {
            // Each case breaks one condition of the passing purge above.
            ReligionType eReligion = FOREIGN;
            switch (reason)
            {
                case "no spread religion": unit.meType = WARRIOR; break;
                case "its own religion": eReligion = SPREAD; break;
                // Religion 0 is added so that city 1 can remove it. Player 0's state religion is
                // then the only ground for refusal.
                case "state religion": eReligion = STATE; tile.mCityTerritory.maReligions.Add(STATE); break;
                case "pagan religion": eReligion = PAGAN; break;
                case "no city territory": tile.mCityTerritory = null; break;
                case "city cannot remove it": tile.mCityTerritory.maReligions.Remove(FOREIGN); break;
                case "purge not unlocked": unit.mPlayer.mbPurgeReligionsUnlock = false; break;
                case "unit not usable": unit.mbUsable = false; break;
                case "unit cannot act": unit.mbCanAct = false; break;
            }
            Assert.False(unit.canPurgeReligion(tile, eReligion));
        }

        [Fact]
        public void ReligiousUnitEntersRivalTerritoryWithoutPeace()
        {
            // Diplomacy 0 is neither peace nor hostile.
            Assert.True(Enters(MISSIONARY));
            Assert.True(Enters(CARAVAN));
            Assert.False(Enters(WARRIOR));
        }

        [Theory]
        [InlineData("unowned tile", true)]
        [InlineData("same team", true)]
        [InlineData("peace", true)]
        [InlineData("hostile teams", true)]
        [InlineData("hide unit unlock", true)]
        [InlineData("capture player seen by the unit's team", true)]
        [InlineData("capture player seen by another team", false)]
        public void PlainUnitEntersTerritory(string situation, bool expected)
        {
            // Each case gives the warrior one ground for entry. The exception is the last case,
            // where the capture player is seen by team 1 instead of the unit's team 0.
            PlayerType eOwner = P1;
            switch (situation)
            {
                case "unowned tile": eOwner = PlayerType.NONE; break;
                // Player 3 is on team 0, the unit's own team.
                case "same team": eOwner = (PlayerType)3; break;
                case "peace": game.meDiplomacy = (DiplomacyType)1; break;
                case "hostile teams": game.meDiplomacy = (DiplomacyType)2; break;
                case "hide unit unlock": game.player(P0).maHideUnitUnlocks.Add(WARRIOR); break;
                case "capture player seen by the unit's team": tile.maVisibleCapturePlayers[T0] = P0; break;
                case "capture player seen by another team": tile.maVisibleCapturePlayers[T1] = P0; break;
            }
            Assert.Equal(expected, Enters(WARRIOR, eOwner));
        }

        // Cities 0 to 7 hold religion 0: player 0 owns only three of them. The minimum turns (10,
        // now 5) do not apply to the religious victory.
        [Theory]
        [InlineData(8, 0, true)]
        [InlineData(7, 0, false)]
        [InlineData(8, 3, false)]
        public void ReligiousVictoryNeedsThreeQuartersOfAllCitiesAndItsOwnHolyCity(int iBelieving, int iHolyCityOwner, bool expected)
        {
            // With 8, religion 0 reaches 80 percent of the ten cities. With 7 it reaches 70
            // percent, which is under three quarters.
            for (int i = 0; i < iBelieving; i++)
            {
                game.maCities[i].maReligions.Add(STATE);
            }
            // With 0, city 0 stays with player 0. With 3 it goes to player 3, a teammate with no
            // state religion, and the test expects no victory although eight cities believe.
            game.maCities[0].mPlayer = game.maPlayers[iHolyCityOwner];
            Assert.Equal(expected, game.checkVictory(RELIGIOUS, T0));
        }

        // The points victory, with team 0 holding 40 + 6 VP of 100.
        [Theory]
        [InlineData("none", 0, true)]
        [InlineData("not enabled", 0, false)]
        [InlineData("team not alive", 0, false)]
        [InlineData("turn 1", 0, false)]
        [InlineData("conquest, rival alive", 0, false)]
        [InlineData("conquest, rivals out or human allies", 0, true)]
        [InlineData("conquest, one team", 0, false)]
        [InlineData("ambitions, too few", 0, false)]
        [InlineData("ambitions, with margin", 20, true)]
        [InlineData("VP percent", 0, false)]
        [InlineData("VP percent", 10, true)]
        [InlineData("opponent points, too close", 0, false)]
        [InlineData("opponent points, far behind", 0, true)]
        [InlineData("opponent points, not human", 0, false)]
        [InlineData("opponent points, one team", 0, false)]
        [InlineData("minimum turns", 0, false)]
        public void GeneralVictoryRules(string rule, int iMarginPercent, bool expected)
        {
            InfoVictory info = game.infos().victory(POINTS);
            game.player(P0).miVPs = 40;
            // Player 3 is on team 0, so team 0 holds 40 + 6 = 46 VP.
            game.maPlayers[3].miVPs = 6;
            // The opponent-points rule is expected to need a human team, and the not-human case
            // clears it.
            game.maHumanTeams.Add(T0);
            // The rule name's prefix sets the victory's flags, so each case turns on only its own
            // rule. The opponent cases also set a 50 percent cap.
            info.mbConquest = rule.StartsWith("conquest");
            info.mbAmbitions = rule.StartsWith("ambitions");
            info.miOpponentMaxPointPercent = rule.StartsWith("opponent") ? 50 : 0;
            switch (rule)
            {
                case "not enabled": game.maEnabledVictories.Remove(POINTS); break;
                case "team not alive": game.maDeadTeams.Add(T0); break;
                case "turn 1": game.miTurn = 1; break;
                case "conquest, rival alive": game.maDeadTeams.Add(T2); break;
                // Team 2 has surrendered and team 1 is a human ally of team 0.
                case "conquest, rivals out or human allies": game.maSurrenderedTeams.Add(T2); game.maHumanTeams.Add(T1); game.maTeamAlliances[T1] = T0; break;
                // This leaves players 0 and 3, both on team 0, so getNumTeamsInt drops to 1.
                case "conquest, one team": case "opponent points, one team": game.maPlayers.RemoveRange(1, 2); break;
                // Player 3 on team 0 has nine ambitions against the ceiling of 10. With no margin
                // the check fails, and with a margin of 20 it is expected to pass.
                case "ambitions, too few": case "ambitions, with margin": game.maPlayers[3].miAmbitionsFinished = 9; break;
                // 46 of 100 VP is below 50 percent, and a margin of 10 is expected to let it pass.
                case "VP percent": info.miPercentVP = 50; break;
                // Half of team 0's 46 VP is 23, so an opponent with 24 is too close and one with
                // 23 is far enough behind.
                case "opponent points, too close": game.player(P1).miVPs = 24; break;
                case "opponent points, far behind": game.player(P1).miVPs = 23; break;
                case "opponent points, not human": game.maHumanTeams.Clear(); break;
                // Turn 5 is below 10, so this victory is blocked, unlike the religious one.
                case "minimum turns": info.miMinTurns = 10; break;
            }
            Assert.Equal(expected, game.checkVictory(POINTS, T0, iMarginPercent));
        }
    }
}
