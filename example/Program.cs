/*
 * Sets up a small game with three players, three religions and ten cities, then loads the religion
 * victory mod through its Initialize entry point. With the mod loaded, it prints the answers to
 * the game's own rule queries: purging a religion, entering territory, and two victories. After
 * Shutdown, it repeats one territory query for comparison.
 */
using System;
using TenCrowns.AppCore;
using TenCrowns.GameCore;

namespace ReligionVictory.Example
{
    /// <summary>
    /// Does the game's part, and no more: builds a small game in the stand-in (stubs/), loads the mod
    /// as the game does, and asks the game's own rules, now answered by the mod.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// A literal 0 converts to any enum without a cast, but the other values need an explicit
        /// cast.
        /// </summary>
        const ReligionType SUN = 0, MOON = (ReligionType)1, STARS = (ReligionType)2;
        const UnitType MISSIONARY = 0, CARAVAN = (UnitType)1, SPEARMAN = (UnitType)2;
        const PlayerType RED = 0, BLUE = (PlayerType)1;
        const VictoryType RELIGIOUS = 0, POINTS = (VictoryType)1;

        public static void Main()
        {
            Game game = new Game { miTurn = 40, miVPToWin = 100 };
            Infos infos = game.infos();
            // Units are added in the same order as the UnitType constants, so index 0 is the
            // missionary, 1 the caravan and 2 the spearman.
            infos.maUnits.Add(new InfoUnit { meSpreadReligion = SUN, mbReligious = true });
            infos.maUnits.Add(new InfoUnit { mbCaravan = true });
            infos.maUnits.Add(new InfoUnit());
            // The game's one diplomacy between the players is neither peace nor hostile.
            infos.maDiplomacies.Add(new InfoDiplomacy());
            // Victories follow the VictoryType constants: index 0 is the religious one and index 1
            // is the points one.
            infos.maVictories.Add(new InfoVictory { mzType = "VICTORY_RELIGION" });
            infos.maVictories.Add(new InfoVictory { miPercentVP = 50 });
            game.maEnabledVictories.UnionWith(new[] { RELIGIOUS, POINTS });

            // Red, Blue and Green, each on a team of its own; Green has no state religion.
            Player red = new Player { mGame = game, meTeam = 0, meStateReligion = SUN, mbPurgeReligionsUnlock = true, miVPs = 60 };
            Player blue = new Player { mGame = game, meTeam = (TeamType)1, meStateReligion = MOON, miVPs = 30 };
            Player green = new Player { mGame = game, meTeam = (TeamType)2, miVPs = 10 };
            game.maPlayers.AddRange(new[] { red, blue, green });
            string[] names = { "Ashford", "Brightwater", "Coldmere", "Dunhollow", "Eastreach", "Fallowfield", "Greystone", "Highmoor", "Ironbridge", "Juniper" };
            Player[] owners = { red, blue, green, red, blue, green, red, blue, green, red };
            for (int i = 0; i < names.Length; i++)
            {
                // Owners cycle red, blue, green, so red gets cities 0, 3, 6 and 9, blue gets 1, 4
                // and 7, and green gets 2, 5 and 8.
                City city = new City { mPlayer = owners[i], mzName = names[i] };
                // The Sun is in eight of the ten cities, the Moon in two, the Stars in three.
                city.maReligions.Add(i < 8 ? SUN : MOON);
                // This is true for i = 1, 4 and 7: Brightwater, Eastreach and Highmoor.
                if (i % 3 == 1)
                {
                    city.maReligions.Add(STARS);
                }
                game.maCities.Add(city);
            }
            game.maCities[0].maHolyReligions.Add(SUN);
            game.maCities[9].maHolyReligions.Add(MOON);
            // This reassignment runs after the loop, so Juniper, the Moon's holy city, goes to
            // Blue, and Red is left with three cities.
            game.maCities[9].mPlayer = blue;

            ReligionVictoryClass mod = new ReligionVictoryClass();
            // Initialize runs before any rule query below, so that those queries reach the mod.
            mod.Initialize(new ModSettings());

            Unit missionary = new Unit { mGame = game, mPlayer = red, meType = MISSIONARY };
            // Brightwater is Blue's city and holds the Sun and the Stars.
            Tile brightwater = new Tile { mGame = game, mCityTerritory = game.maCities[1] };
            Console.WriteLine("Red's missionary may purge the Stars from Brightwater: " + missionary.canPurgeReligion(brightwater, STARS));
            Console.WriteLine("Red's missionary may purge its own Sun from Brightwater: " + missionary.canPurgeReligion(brightwater, SUN));
            string[] unitNames = { "missionary", "caravan", "spearman" };
            foreach (UnitType eUnit in new[] { MISSIONARY, CARAVAN, SPEARMAN })
            {
                // Both sides are players, not tribes, so TribeType.NONE is passed for each tribe.
                Console.WriteLine("Red's " + unitNames[(int)eUnit] + " may enter Blue's territory: " + brightwater.canEnterTerritory(eUnit, RED, TribeType.NONE, BLUE, TribeType.NONE));
            }
            Console.WriteLine("Red wins the religious victory: " + game.checkVictory(RELIGIOUS, red.getTeam()));
            Console.WriteLine("Blue wins the religious victory: " + game.checkVictory(RELIGIOUS, blue.getTeam()));
            // Half of miVPToWin (100) is 50 VP, which Red's 60 exceeds and Blue's 30 does not.
            Console.WriteLine("Red wins the points victory (60 of 100 VP, 50 percent needed): " + game.checkVictory(POINTS, red.getTeam()));
            Console.WriteLine("Blue wins the points victory (30 of 100 VP, 50 percent needed): " + game.checkVictory(POINTS, blue.getTeam()));

            mod.Shutdown();
            // This repeats the missionary query from the loop, so the two answers can be compared.
            Console.WriteLine("After Shutdown, the game's own answer: Red's missionary may enter Blue's territory: " + brightwater.canEnterTerritory(MISSIONARY, RED, TribeType.NONE, BLUE, TribeType.NONE));
        }
    }
}
