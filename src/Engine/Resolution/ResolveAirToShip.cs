using System.Collections.Generic;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    /// <summary>
    /// Resolves the bombers of one strike that got through against the ships of the other side:
    /// each bomber squadron attacks one ship, loses planes to the ships' flak, and scores bomb or
    /// torpedo hits.
    /// </summary>
    public class ResolveAirToShip : ResolveAirToSurface
    {
        /// <summary>The ships the strike may attack: the side opposite the striking half.</summary>
        public SortedShipList targets;

        public ResolveAirToShip() : base("ResolveAirToShip")
        {
        }

        public ResolveAirToShip(GameNode gameNode, Location loc, uint dayOfAction, bool bUpperStrike)
            : base("ResolveAirToShip", gameNode, loc, dayOfAction, bUpperStrike)
        {
        }

        /// <summary>An upper strike attacks the playing side's ships, a lower one the other side's.</summary>
        protected override void SetSquadronLists()
        {
            base.SetSquadronLists();
            targets = _location.ShipsPresentForSide(_bUpperStrike ? _gameNode.PlayingSide : _gameNode.OtherSide);
        }

        /// <summary>
        /// A target afloat and not doomed by the damage already dealt (extra): a carrier if any is
        /// left, otherwise a ship chosen by its size. Null when none is left.
        /// </summary>
        private Ship PickTarget(Dictionary<Ship, uint> extra)
        {
            List<Ship> carriers = new List<Ship>();
            List<Ship> others = new List<Ship>();
            uint totalWeight = 0;
            foreach (Ship s in targets)
            {
                uint dealt;
                extra.TryGetValue(s, out dealt);
                if (s.WillBeSunk || s.Damage + dealt >= s.DamageCapacity)
                {
                    continue;
                }

                if (s.IsCarrier)
                {
                    carriers.Add(s);
                }

                others.Add(s);
                totalWeight += s.SurfaceTargetWeight;
            }
            if (carriers.Count > 0)
            {
                return carriers[_gameNode.rand.Next(carriers.Count)];
            }

            int pick = (int)(_gameNode.rand.NextDouble() * totalWeight);
            foreach (Ship s in others)
            {
                pick -= (int)s.SurfaceTargetWeight;
                if (pick < 0)
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>Each bomber squadron of the strike attacks one target ship.</summary>
        protected override void AllocateBombers()
        {
            Dictionary<Ship, uint> none = new Dictionary<Ship, uint>();
            foreach (AirSquadron sq in _Strike)
            {
                Ship target = sq.IsFighter ? null : PickTarget(none);
                if (target == null)
                {
                    continue;
                }

                AtSBattle battle = new AtSBattle();
                battle.Attacker = CreateAirSquadronElementForAttack(sq, sq._numAttacking);
                battle.TargetShip = target;
                battle.DefenderTop = !_bUpperStrike;
                _BattleList.Add(battle);
            }
            bBattleListSet = true;
        }

        /// <summary>
        /// Each attacking plane risks the flak of the whole target force: every ship afloat adds
        /// 0.5 plus a tenth per secondary gun, and the chance is that sum over ten times the
        /// squadron's defense (e.g. 4.3 against defense 3 gives 14%).
        /// </summary>
        protected override void CalcAAFire()
        {
            double aa = 0;
            foreach (Ship s in targets)
            {
                if (!s.IsSunk)
                {
                    aa += 0.5 + s.NumSecGuns / 10.0;
                }
            }

            foreach (AtSBattle battle in _BattleList)
            {
                double chance = aa / (10.0 * System.Math.Max(1u, battle.Attacker._defense));
                battle.AttackerLoses = 0;
                for (int i = 0; i < battle.Attacker.NumEffectivePlanes; i++)
                {
                    if (_gameNode.rand.NextDouble() < chance)
                    {
                        battle.AttackerLoses++;
                        battle.Attacker.PendingLosses++;
                    }
                }
            }
        }

        /// <summary>
        /// Each plane that survived the flak hits with 20% (dive), 15% (torpedo) or 5% (level
        /// bomber), times its combat efficiency. A bomb does 20-49 damage and a torpedo 40-99.
        /// A squadron whose target is already doomed by the attacks before it picks another.
        /// </summary>
        protected override void CalcBombingResults()
        {
            Dictionary<Ship, uint> dealt = new Dictionary<Ship, uint>();
            foreach (AtSBattle battle in _BattleList)
            {
                uint already;
                dealt.TryGetValue(battle.TargetShip, out already);
                if (battle.TargetShip.Damage + already >= battle.TargetShip.DamageCapacity)
                {
                    Ship other = PickTarget(dealt);
                    if (other == null)
                    {
                        continue;
                    }

                    battle.TargetShip = other;
                }
                bool torpedo = battle.Attacker._type == AirSquadron.type.TorpedoBomber;
                double hitChance = battle.Attacker._type == AirSquadron.type.DiveBomber ? 0.2 : torpedo ? 0.15 : 0.05;
                hitChance *= System.Math.Min(1.0, battle.Attacker._CombatEfficiency);
                battle.TorpedoHits = 0;
                battle.BombHits = 0;
                battle.DefenderDamage = 0;
                uint planes = battle.Attacker.NumEffectivePlanes - System.Math.Min(battle.AttackerLoses, battle.Attacker.NumEffectivePlanes);
                for (int i = 0; i < planes; i++)
                {
                    if (_gameNode.rand.NextDouble() >= hitChance)
                    {
                        continue;
                    }

                    if (torpedo)
                    {
                        battle.TorpedoHits++;
                        battle.DefenderDamage += (uint)(40 + 60 * _gameNode.rand.NextDouble());
                    }
                    else
                    {
                        battle.BombHits++;
                        battle.DefenderDamage += (uint)(20 + 30 * _gameNode.rand.NextDouble());
                    }
                }
                dealt.TryGetValue(battle.TargetShip, out already);
                dealt[battle.TargetShip] = already + battle.DefenderDamage;
            }
        }

        /// <summary>A received battle joins the list and queues its attack; its flak losses are taken.</summary>
        public override void AddBattle(Battle battle)
        {
            AtSBattle atsBattle = battle as AtSBattle;
            if (atsBattle != null)
            {
                _BattleList.Add(atsBattle);
                _subStepQueue.Enqueue(new IncAirToShip(atsBattle, this, _gameNode));
                atsBattle.ApplyAADamageToAttacker();
            }
        }

        /// <summary>One attack animation per battle; flak losses are taken as each is queued.</summary>
        protected override void CreateIncrementalsFromBattleList()
        {
            foreach (AtSBattle battle in _BattleList)
            {
                _subStepQueue.Enqueue(new IncAirToShip(battle, this, _gameNode));
                battle.ApplyAADamageToAttacker();
            }
            base.CreateIncrementalsFromBattleList();
        }

        protected override void Wrapup()
        {
            RestoreParentSquadrons();
        }
    }
}
