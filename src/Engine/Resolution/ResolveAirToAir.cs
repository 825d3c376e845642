/*
 * Resolves a raid's air combat at one location, where the strike squadrons meet the opposing
 * base's CAP. CalcResults first lets strike squadrons drop out. It then pairs strike fighters with
 * CAP fighters and CAP fighters with bombers, records each pairing as an AtABattle in _BattleList,
 * and queues an IncAirToAir display step for each. If bombers survive, a ship strike or a base
 * strike is pushed as the next resolution step. When a battle list is already set, the rolls are
 * skipped and only the stored battles are queued.
 */
using System.Collections.Generic;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    public class ResolveAirtoAir : ResolveAirtoX
    {
        /// <summary>
        /// Reset at the start of each CalcResults and set only inside CalcStrikeResults. It
        /// therefore stays false when the battle list was already set.
        /// </summary>
        private bool bStrikeGetsThrough;
        /// <summary>
        /// Squadrons of the base opposite the strike, filled by SetSquadronLists.
        /// </summary>
        public IList<AirSquadron> _CAP;

        public ResolveAirtoAir() : base("ResolveAirtoAir")
        {
        }

        public ResolveAirtoAir(GameNode gameNode, Location loc, uint dayOfAction, bool bUpperStrike)
            : base("ResolveAirtoAir", gameNode, loc, dayOfAction, bUpperStrike)
        {
        }

        protected override void SetSquadronLists()
        {
            base.SetSquadronLists();
            if (ASP != null)
            {
                // An upper strike is met by the lower base's squadrons, and a lower strike by the
                // upper base's. DefendingShipGrid uses the same upper/lower split.
                if (_bUpperStrike)
                    _CAP = ASP.LowerBase.SquadronList;
                else
                    _CAP = ASP.UpperBase.SquadronList;
            }
        }

        private Location LocationOfAction()
        {
            return ASP.location;
        }


        private ShipGrid DefendingShipGrid()
        {
            if (_bUpperStrike)
                return ASP._bottomShipGrid;
            else
                return ASP._topShipGrid;
        }

        /// <summary>
        /// Determine whether there are ships present to attack if we get through the CAP.
        /// </summary>
        /// <returns></returns>
        private bool TargetShipsPresent()
        {
            SortedShipList targetShips;
            // An upper strike targets the playing side's ships, and a lower strike the other
            // side's. A null list counts as no ships.
            if (_bUpperStrike)
                targetShips = _location.ShipsPresentForSide(_gameNode.PlayingSide);
            else
                targetShips = _location.ShipsPresentForSide(_gameNode.OtherSide);
            if (targetShips != null && targetShips.NumShips > 0)
                return true;
            else
                return false;
        }

        private bool TargetBasePresent()
        {
            bool bPlayerDefending = ASP.IsPlayerDefending();
            // True when the strike direction matches whether the player is defending. An upper
            // strike needs the player defending; a lower strike needs the player not defending.
            if (_bUpperStrike == bPlayerDefending)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Each strike squadron rolls its own drop-outs before any combat. CAP squadrons are not
        /// touched.
        /// </summary>
        private void CalcDropouts()
        {
            if (_Strike == null)
                return;
            foreach (AirSquadron sq in _Strike)
                sq.CalcDropOut();
        }

        /// <summary>
        /// Picks a bomber squadron with a chance proportional to its _numPlanes. With 6 and 4
        /// planes the total is 10. A roll of 5 ends on the first squadron (5-6=-1), while a roll of
        /// 7 passes it (7-6=1) and ends on the second (1-4=-3). Rolls 6 to 9 therefore choose the
        /// second squadron, a 40 percent chance. Returns null for an empty list, and also when
        /// several squadrons all have zero planes, since the remainder never drops below 0.
        /// </summary>
        protected AirSquadron BomberSquadronToIntercept(List<AirSquadron> Bombers)
        {
            AirSquadron target = null;
            if (Bombers.Count > 1)
            {
                int totalPlanes = 0;
                foreach (AirSquadron sq in Bombers)
                    totalPlanes += (int) sq._numPlanes;

                int rand = (int) (_gameNode.rand.NextDouble()*totalPlanes);
                foreach (AirSquadron sq in Bombers)
                {
                    rand -= (int) sq._numPlanes;
                    if (rand < 0)
                    {
                        target = sq;
                        break;
                    }
                }
            }
            else if (Bombers.Count == 1)
                target = Bombers[0];
            return target;
        }

        private void CalcStrikeResults()
        {
            List<AirSquadron> strikeFighters = new List<AirSquadron>();
            List<AirSquadron> strikeBombers = new List<AirSquadron>();

            // An empty strike list adds no battles and leaves bStrikeGetsThrough false.
            if (_Strike.Count == 0)
                return;

            // With no CAP squadrons there is no fight: any bomber with effective planes gets
            // through. The method returns before setting bBattleListSet and IsProcessed here.
            if (_CAP.Count == 0)
            {
                // Immediately jump the pointer to the AF/base
                foreach (AirSquadron sq in _Strike)
                    if (!sq.IsFighter && sq.NumEffectivePlanes > 0)
                        bStrikeGetsThrough = true;
                return;
            }
            // Squadrons with no effective planes go into neither list, so they neither fight nor
            // count toward getting through.
            foreach (AirSquadron sq in _Strike)
                if (sq.IsFighter && sq.NumEffectivePlanes > 0)
                    strikeFighters.Add(sq);
                else if (sq.NumEffectivePlanes > 0)
                    strikeBombers.Add(sq);

            // Dogfight!
            List<AirSquadron> CAPFighters = new List<AirSquadron>();
            bool bHasFighters = false;
            foreach (AirSquadron sq in _CAP)
                if (sq.IsFighter && sq.NumEffectivePlanes > 0)
                {
                    CAPFighters.Add(sq);
                    bHasFighters = true;
                }
            // Fighter sweep: strike fighter squadrons are assigned to CAP fighters in turn. With
            // three strike squadrons and two CAP squadrons, the pairings use CAP 0, CAP 1, then
            // CAP 0 again. A CAP squadron can therefore fight more than once, and when strike
            // fighters are fewer, some CAP squadrons do not fight in this phase.
            if (bHasFighters && strikeFighters.Count > 0)
            {
                int fCounter = 0; // Counter for which CAP squadron to use ('round-robin selection)

                foreach (AirSquadron strikeSquad in strikeFighters)
                {
                    if (fCounter >= CAPFighters.Count)
                        fCounter = 0;

                    AirSquadron capSquad = CAPFighters[fCounter];
                    // Passing true makes the CAP squadron the defender, so PostProcess looks up
                    // the attacker in _Strike and the defender in _CAP.
                    AtABattle battle = new AtABattle(strikeSquad, capSquad, true, ASP.TheApp);
                    battle.CalcResults(_gameNode.rand);
                    _BattleList.Add(battle);
                    fCounter++;
                }
            }

            int whichBomber = 0;
            if (strikeBombers.Count > 1)
                if (_gameNode.rand.NextDouble() > .5)
                    whichBomber = 1;


            // Interception: each CAP fighter squadron, including those that just fought, attacks
            // one weighted-random bomber if it still has effective planes. That check runs after
            // the fighter sweep. Several CAP squadrons may pick the same bomber.
            foreach (AirSquadron CAPFighter in CAPFighters)
            {
                if (CAPFighter.NumEffectivePlanes > 0 && strikeBombers.Count > 0)
                {
                    AirSquadron bomber = BomberSquadronToIntercept(strikeBombers);
                    if (bomber != null)
                    {
                        // Passing false makes the CAP fighter the attacker, found in _CAP by
                        // PostProcess, and the bomber the defender, found in _Strike. A
                        // torpedo-bomber defender gets a third round in CalcResults.
                        AtABattle battle = new AtABattle(CAPFighter, bomber, false, ASP.TheApp);
                        battle.CalcResults(_gameNode.rand);
                        _BattleList.Add(battle);
                        whichBomber++;
                    }
                }
            }


            // Any bomber with effective planes left after the pending losses from the
            // interceptions above lets the strike through.
            foreach (AirSquadron strikeSquad in strikeBombers)
                if (strikeSquad.NumEffectivePlanes > strikeSquad.PendingLosses)
                    bStrikeGetsThrough = true;

            // Marks the list as computed, so a later CalcResults does not roll again.
            bBattleListSet = true;
            _BattleList.IsProcessed = true;
        }

        /// <summary>
        /// A battle list from the host stops CalcStrikeResults from rolling again, so both sides
        /// use the same battles.
        /// </summary>
        protected override bool InternalSetClientBattleList(BattleList battleList)
        {
            _clientBattleList = battleList;

            bBattleListSet = true;

            return bBattleListSet;
        }


        protected override void CalcResults()
        {
            base.CalcResults();
            bStrikeGetsThrough = false;

            // A list set by InternalSetClientBattleList or by an earlier run skips the drop-out
            // and combat rolls. bBattleListSet is also set here because CalcStrikeResults can
            // return early on an empty strike or an empty CAP.
            if (!bBattleListSet)
            {
                CalcDropouts();
                CalcStrikeResults();
                bBattleListSet = true;
            }

            // Each AtABattle gets one IncAirToAir sub-step, queued in list order. Other Battle
            // types in the list are skipped.
            foreach (Battle battle in _BattleList)
            {
                if (battle is AtABattle)
                {
                    AtABattle atab = battle as AtABattle;
                    IncAirToAir ia2a = new IncAirToAir(atab, this, _gameNode);
                    _subStepQueue.Enqueue(ia2a);
                }
            }

            if (bStrikeGetsThrough)
            {
                ResolutionStep response = null;
                // Ships at the location take priority. The base is attacked only when no target
                // ships are present and TargetBasePresent holds; if neither applies, no step is
                // pushed.
                if (TargetShipsPresent())
                {
                    response = new ResolveAirToShip(
                        _gameNode, _location, _dayOfAction, _bUpperStrike);
                }
                else if (TargetBasePresent())
                {
                    response = new ResolveAirToBase(_gameNode,
                                                    _location, _dayOfAction, _bUpperStrike);
                }
                if (response != null)
                    _gameNode.PushResolutionStep(response);
            }

            _updateState = UpdateState.Display;
        }

        private void UpdateButtonDisplays()
        {
            foreach (AirSquadron sq in _CAP)
                sq._display.UpdateDisplay();
            foreach (AirSquadron sq in _Strike)
                sq._display.UpdateDisplay();
        }

        /// <summary>
        /// Adds a battle that did not come from this step's rolls and queues its display step at
        /// once. Only AtABattle instances are accepted; anything else is ignored.
        /// </summary>
        public override void AddBattle(Battle battle)
        {
            if (battle is AtABattle)
            {
                AtABattle atab = battle as AtABattle;
                _BattleList.Add(atab);
                IncAirToAir ia2a = new IncAirToAir(atab, this, _gameNode);
                _subStepQueue.Enqueue(ia2a);
            }
        }
    }
}
