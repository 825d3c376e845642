/*
 * Resolves an air strike against a base location. AllocateBombers turns each non-fighter squadron
 * into an air-to-surface battle against the location. CalcAAFire and CalcBombingResults roll
 * per-plane losses and hits. The incremental creators queue one IncAirToBase animation step per
 * battle and apply the anti-aircraft damage to the attacker as they queue it. Wrapup restores the
 * parent squadrons.
 */
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    public class ResolveAirToBase : ResolveAirToSurface
    {
        public ResolveAirToBase() : base("ResolveAirToBase")
        { }
        public ResolveAirToBase(GameNode gameNode, Location loc, uint dayOfAction, bool bUpperStrike)
            : base("ResolveAirToBase", gameNode, loc, dayOfAction, bUpperStrike)
        {}
        
        protected override void AllocateBombers()
        {
            AirSquadronElement element;
            AtSBattle battle;
            foreach (AirSquadron strikes in _Strike)
            { //Decide which type action should be taken
                // Fighters get no battle here. Only bombers attack the base.
                if (strikes.IsFighter == false)
                {
                    element = CreateAirSquadronElementForAttack(strikes, strikes._numAttacking);
                    battle = new AtSBattle();
                    battle.Attacker = element;
                    battle.TargetBase = _location;
                    // The defender is drawn on the side opposite the strike, so an upper strike
                    // puts the base at the bottom.
                    battle.DefenderTop = !_bUpperStrike;
                    _BattleList.Add(battle);
                }
            }
            bBattleListSet = true;
        }
        protected override void CalcAAFire()
        {
            // The per-plane loss chance is PortValue / 5 divided by the attacker's defense. For
            // example, a port value of 10 and a defense of 4 give 2 / 4 = 0.5. A defense of 0
            // falls back to 0.9, and a ratio of 1 or more downs every plane.
            double portShipMod = _location.PortValue / 5.0;
            double AAModifier;
            int count;
            foreach (AtSBattle battle in _BattleList)
            {
                AAModifier = 0.9;
                if (battle.Attacker._defense != 0)
                {
                    AAModifier = portShipMod / battle.Attacker._defense;
                }
                // AttackerLoses is reset for each battle, while PendingLosses is only incremented
                // here.
                battle.AttackerLoses = 0;
                for (count = 0; count < battle.Attacker.NumEffectivePlanes; count++)
                {
                    //Make a run at them for each
                    if (_gameNode.rand.NextDouble() < AAModifier)
                    {
                        //hit register as injured
                        battle.AttackerLoses++;
                        battle.Attacker.PendingLosses++;
                    }
                }
            }
        }
        protected override void CalcBombingResults()
        {
            double damageModifier;
            int count;
            foreach (AtSBattle battle in _BattleList)
            {
                // Each effective plane has a 20% chance to hit. A hit adds 10 × NextDouble()
                // truncated to a uint, which is 0 to 9 damage, so a hit can add nothing.
                damageModifier = 0.2;
                battle.DefenderDamage = 0;
                battle.BombHits = 0;
                for (count = 0; count < battle.Attacker.NumEffectivePlanes; count++)
                {
                    {
                        if (_gameNode.rand.NextDouble() < damageModifier)
                        {
                            double randomDamage = 10 * _gameNode.rand.NextDouble();
                            battle.DefenderDamage += (uint)randomDamage;
                            battle.BombHits++;
                        }
                    }
                }
            }
        }

        #region Network functions
        protected override bool InternalSetClientBattleList(BattleList battleList)
        {
            // On the client the battle list arrives over the network, so it is stored and marked
            // as set without any rolls.
            _clientBattleList = battleList;
            bBattleListSet = true;
            return bBattleListSet;
        }
        #endregion

        public override void AddBattle(Battle battle)
        {
            // Battles of any other type are ignored.
            if (battle is AtSBattle)
            {
                AtSBattle atGbattle = battle as AtSBattle;
                _BattleList.Add(atGbattle);
                IncAirToBase bom = new IncAirToBase(atGbattle, this, _gameNode);
                _subStepQueue.Enqueue(bom);
                // The anti-aircraft damage is applied when the step is queued, before its
                // animation runs.
                atGbattle.ApplyAADamageToAttacker();
            }
        }

        protected override void CreateIncrementalsFromBattleList()
        {
            foreach (AtSBattle gbattle in _BattleList)
            {
                IncAirToBase incAtGB = new IncAirToBase(gbattle, this, _gameNode);
                _subStepQueue.Enqueue(incAtGB);
                gbattle.ApplyAADamageToAttacker();
            }
            // The base version runs after this class has queued its own steps.
            base.CreateIncrementalsFromBattleList();
        }

        protected override void CreateResultsDisplay()
        {
        }
        protected override void Wrapup()
        {
            RestoreParentSquadrons();
        }
    }
}
