namespace WPPXNA.Elements
{
    /// <summary>
    /// Code that leads each node in the binary stream. Each name equals a TagFactory.MakeElement
    /// key (case-insensitively), because the reader feeds ToString() to MakeElement. 0 is unknown.
    /// </summary>
    public enum binaryTag : ushort
    {
        none = 0,
        ship = 1,
        route = 2,
        location = 3,
        taskforce = 4,
        oob = 5,
        airsquadron = 6,
        game = 7,
        locationlist = 8,
        routelist = 9,
        AIPlanASP = 10,
        AIPlanSAB = 11,
        PrepDay = 12,
        ResolveAirtoAir = 13,
        ResolveAirToBase = 14,
        ResolveAirToShip = 15,
        ResolveASPBattle = 16,
        ResolveInvasion = 17,
        ResolveShipToShip = 18,
        ResolveSurfaceAction = 19,
        ResolveSurfaceTorpedoAttack = 20,
        ResolveWrapASP = 21,
        ResolveWrapSAB = 22,
        WrapDay = 23,
        WrapTurn = 24,
        TestNetResolve = 25,
        ATA = 26,
        ATS = 27,
        STS = 28,
        StSTorpedo = 29,
        UserSettings = 30,
        BattleReport = 31,
        BattleParticipant = 32,
        navalgun = 33,
        AirSquadronList = 34,
        BattleList = 35
    }
}
