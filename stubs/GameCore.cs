// Stands in for the game's rules, which are not here: only the members that the mod calls, each
// answered from plain public state that its caller sets. The three methods that the mod patches
// give the stand-in's plain answer (false); while the mod is loaded they never run.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TenCrowns.GameCore
{
    /// <summary>
    /// Every query here reads a public field, list or set that the test fills in. Infos and
    /// Game.player index their lists by casting the enum to int, so an id must be a valid position,
    /// and NONE (-1) throws. Player counts walk Game's whole city list for cities that the player
    /// owns. getNumTeamsInt gives the highest team in use plus one.
    /// </summary>
    public enum ReligionType { NONE = -1 }
    public enum PlayerType { NONE = -1 }
    public enum TribeType { NONE = -1 }
    public enum TeamType { NONE = -1 }
    public enum UnitType { NONE = -1 }
    public enum VictoryType { NONE = -1 }
    public enum DiplomacyType { NONE = -1 }

    public class InfoUnit
    {
        public ReligionType meSpreadReligion = ReligionType.NONE;
        public bool mbReligious;
        public bool mbCaravan;
    }

    public class InfoDiplomacy
    {
        public bool mbHostile;
        public bool mbPeace;
    }

    public class InfoVictory
    {
        public string mzType = "";
        public bool mbConquest;
        public bool mbAmbitions;
        public int miPercentVP;
        public int miOpponentMaxPointPercent;
        public int miMinTurns;
    }

    public class InfoGlobals
    {
        public int UNIT_PURGE_COST;
        public int MAX_AMBITIONS;
    }

    public class Utils
    {
        // Scales iValue by (100 + iPercent) percent: 40 with 10 gives 44.
        public int modify(int iValue, int iPercent, bool bUnused) => iValue * (100 + iPercent) / 100;
    }

    public class Infos
    {
        public List<InfoUnit> maUnits = new List<InfoUnit>();
        public List<InfoDiplomacy> maDiplomacies = new List<InfoDiplomacy>();
        public List<InfoVictory> maVictories = new List<InfoVictory>();
        public InfoGlobals Globals = new InfoGlobals();
        readonly Utils mUtils = new Utils();

        public InfoUnit unit(UnitType eUnit) => maUnits[(int)eUnit];
        public InfoDiplomacy diplomacy(DiplomacyType eDiplomacy) => maDiplomacies[(int)eDiplomacy];
        public InfoVictory victory(VictoryType eVictory) => maVictories[(int)eVictory];
        public Utils utils() => mUtils;
    }

    public class City
    {
        public Player mPlayer;
        public string mzName = "";
        public HashSet<ReligionType> maReligions = new HashSet<ReligionType>();
        public HashSet<ReligionType> maHolyReligions = new HashSet<ReligionType>();

        public Player player() => mPlayer;
        public string getName() => mzName;
        public bool canRemoveReligion(ReligionType eReligion) => maReligions.Contains(eReligion);
        public bool isReligionHolyCity(ReligionType eReligion) => maHolyReligions.Contains(eReligion);
    }

    public class Player
    {
        public Game mGame;
        public TeamType meTeam;
        public ReligionType meStateReligion = ReligionType.NONE;
        public bool mbPurgeReligionsUnlock;
        public HashSet<UnitType> maHideUnitUnlocks = new HashSet<UnitType>();
        public int miAmbitionsFinished;
        public int miVPs;

        public TeamType getTeam() => meTeam;
        public ReligionType getStateReligion() => meStateReligion;
        public bool hasStateReligion() => meStateReligion != ReligionType.NONE;
        public bool isPurgeReligionsUnlock() => mbPurgeReligionsUnlock;
        public bool isHideUnitUnlock(UnitType eUnit) => maHideUnitUnlocks.Contains(eUnit);
        public int countAmbitionsFinished() => miAmbitionsFinished;
        public int countReligionCities(ReligionType eReligion) => mGame.maCities.Count(c => c.mPlayer == this && c.maReligions.Contains(eReligion));
        public int countHolyCities() => mGame.maCities.Count(c => c.mPlayer == this && c.maHolyReligions.Count > 0);
    }

    public class Unit
    {
        public Game mGame;
        public Player mPlayer;
        public UnitType meType;
        public bool mbUsable = true;
        public bool mbCanAct = true;

        public Game game() => mGame;
        public Player player() => mPlayer;
        public InfoUnit info() => mGame.infos().unit(meType);
        public bool canUseUnit(Player pActingPlayer, bool bTestEnabled) => mbUsable;
        public bool canAct(Player pActingPlayer, int iCost, bool bTestEnabled, bool bTestMoves) => mbCanAct;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool canPurgeReligion(Tile pTile, ReligionType eReligion, bool bTestEnabled = true) => false;
    }

    public class Tile
    {
        public Game mGame;
        public City mCityTerritory;
        public Dictionary<TeamType, PlayerType> maVisibleCapturePlayers = new Dictionary<TeamType, PlayerType>();

        public Game game() => mGame;
        public Infos infos() => mGame.infos();
        public City cityTerritory() => mCityTerritory;
        public PlayerType getVisibleCapturePlayer(TeamType eTeam) => maVisibleCapturePlayers.TryGetValue(eTeam, out PlayerType ePlayer) ? ePlayer : PlayerType.NONE;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool canEnterTerritory(UnitType eUnit, PlayerType ePlayerUnit, TribeType eTribeUnit, PlayerType ePlayerTile, TribeType eTribeTile) => false;
    }

    public class Game
    {
        public Infos mInfos = new Infos();
        public List<Player> maPlayers = new List<Player>();
        public List<City> maCities = new List<City>();
        public int miTurn;
        public int miVPToWin;
        public DiplomacyType meDiplomacy;
        public HashSet<VictoryType> maEnabledVictories = new HashSet<VictoryType>();
        public HashSet<ReligionType> maPaganReligions = new HashSet<ReligionType>();
        public HashSet<TeamType> maDeadTeams = new HashSet<TeamType>();
        public HashSet<TeamType> maSurrenderedTeams = new HashSet<TeamType>();
        public HashSet<TeamType> maHumanTeams = new HashSet<TeamType>();
        public Dictionary<TeamType, TeamType> maTeamAlliances = new Dictionary<TeamType, TeamType>();

        public Infos infos() => mInfos;
        public Player player(PlayerType ePlayer) => maPlayers[(int)ePlayer];
        public PlayerType getNumPlayers() => (PlayerType)maPlayers.Count;
        public TeamType getNumTeams() => (TeamType)getNumTeamsInt();
        public int getNumTeamsInt() => maPlayers.Count == 0 ? 0 : (int)maPlayers.Max(p => p.meTeam) + 1;
        public IEnumerable<City> getCities() => maCities;
        public int getNumCities() => maCities.Count;
        public int getTurn() => miTurn;
        public int getVPToWin() => miVPToWin;
        public int countTeamVPs(TeamType eTeam) => maPlayers.Where(p => p.meTeam == eTeam).Sum(p => p.miVPs);
        public bool isPaganReligion(ReligionType eReligion) => maPaganReligions.Contains(eReligion);
        public bool isVictoryEnabled(VictoryType eVictory) => maEnabledVictories.Contains(eVictory);
        public bool isTeamAlive(TeamType eTeam) => !maDeadTeams.Contains(eTeam);
        public bool isTeamSurrendered(TeamType eTeam) => maSurrenderedTeams.Contains(eTeam);
        public bool isTeamHuman(TeamType eTeam) => maHumanTeams.Contains(eTeam);
        public TeamType getTeamAlliance(TeamType eTeam) => maTeamAlliances.TryGetValue(eTeam, out TeamType eAlly) ? eAlly : TeamType.NONE;
        public DiplomacyType getDiplomacy(TeamType eTeamA, TribeType eTribeA, TeamType eTeamB, TribeType eTribeB) => meDiplomacy;
        public bool isHostile(TeamType eTeamA, TribeType eTribeA, TeamType eTeamB, TribeType eTribeB) => mInfos.diplomacy(getDiplomacy(eTeamA, eTribeA, eTeamB, eTribeB)).mbHostile;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool checkVictory(VictoryType eVictory, TeamType eTeam, int iMarginPercent = 0) => false;
    }
}
