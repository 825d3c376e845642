/*
 * Holds one ship's gunfire against one target ship: the range, the main and secondary gun hits,
 * and the damage they cause. CalcResults rolls hits for both gun types with the game's Random and
 * turns them into damage. ApplyDamageToShip then adds that damage to the target once. The record
 * saves ship IDs in XML or binary form and relies on PostProcess with a ResolveShipToShip step to
 * find the ships again. StSTorpedoAttack derives from it and replaces both the roll and the damage
 * application.
 */
using System.IO;
using System.Xml;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    public class StSBattle : Battle
    {
        /// <summary>
        /// Total from CalcDamage. It is narrowed to ushort in the binary form.
        /// </summary>
        public uint damage;
        public uint CombatRange;
        /// <summary>
        /// Not saved in either format; PostProcess derives it from the step's _bUpperStrike.
        /// </summary>
        public bool DefenderTop;
        public Ship FiringShip;
        private uint FiringShipID;
        public uint numMainGunHits;
        public uint numSecGunHits;
        public Ship TargetShip;
        /// <summary>
        /// Keeps ApplyDamageToShip from applying the same damage twice. It is not saved, so a
        /// restored battle starts with it false.
        /// </summary>
        public bool bDamageApplied;

        private uint TargetShipID;

        public StSBattle() : base("STS")
        {
            bDamageApplied = false;
        }

        /// <summary>
        /// Lets subclasses such as StSTorpedoAttack supply their own tag.
        /// </summary>
        public StSBattle(string tag) : base(tag)
        {
            bDamageApplied = false;
        }

        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);
            if (ciCompare.Compare(AttrName, "FiringShip") == 0)
                FiringShipID = uint.Parse(AttrValue);
            else if (ciCompare.Compare(AttrName, "TargetShip") == 0)
                TargetShipID = uint.Parse(AttrValue);
            else if (ciCompare.Compare(AttrName, "CombatRange") == 0)
                CombatRange = uint.Parse(AttrValue);
            else if (ciCompare.Compare(AttrName, "numMainGunHits") == 0)
                numMainGunHits = uint.Parse(AttrValue);
            else if (ciCompare.Compare(AttrName, "numSecGunHits") == 0)
                numSecGunHits = uint.Parse(AttrValue);
            else if (ciCompare.Compare(AttrName, "damage") == 0) damage = uint.Parse(AttrValue);
        }


        /// <summary>
        /// A null ship is left out. Its ID then stays 0 after loading, and PostProcess skips it.
        /// </summary>
        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            if (FiringShip != null)
                WriteAttributeNameValue(writer, "FiringShip", FiringShip.ID.ToString());
            if (TargetShip != null)
                WriteAttributeNameValue(writer, "TargetShip", TargetShip.ID.ToString());
            WriteAttributeNameValue(writer, "CombatRange", CombatRange.ToString());
            WriteAttributeNameValue(writer, "numMainGunHits", numMainGunHits.ToString());
            WriteAttributeNameValue(writer, "numSecGunHits", numSecGunHits.ToString());
            WriteAttributeNameValue(writer, "damage", damage.ToString());
        }


        #region Save / Restore

        /// <summary>
        /// Field order must match ReadAttributes. Every field is narrowed to ushort, so a
        /// CombatRange above 65535 would wrap.
        /// </summary>
        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            if (FiringShip != null)
                writer.Write((ushort) FiringShip.ID);
            else
                writer.Write((ushort) 0);
            if (TargetShip != null)
                writer.Write((ushort) TargetShip.ID);
            else
                writer.Write((ushort) 0);
            writer.Write((ushort) CombatRange);
            writer.Write((ushort) numMainGunHits);
            writer.Write((ushort) numSecGunHits);
            writer.Write((ushort) damage);
        }

        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            FiringShipID = reader.ReadUInt16();
            TargetShipID = reader.ReadUInt16();
            CombatRange = reader.ReadUInt16();
            numMainGunHits = reader.ReadUInt16();
            numSecGunHits = reader.ReadUInt16();
            damage = reader.ReadUInt16();
        }

        #endregion

        /// <summary>
        /// Ship references are rebuilt from the saved IDs. An ID not found in the step's lists
        /// keeps the previous reference.
        /// </summary>
        public override void PostProcess(ResolutionStep resStep)
        {
            if (resStep is ResolveShipToShip)
            {
                ResolveShipToShip ssr = resStep as ResolveShipToShip;
                if (ssr.firingShips != null && FiringShipID != 0)
                    foreach (Ship ship in ssr.firingShips)
                        if (ship.ID == FiringShipID)
                        {
                            FiringShip = ship;
                            break;
                        }
                if (ssr.targetShips != null && TargetShipID != 0)
                    foreach (Ship ship in ssr.targetShips)
                        if (ship.ID == TargetShipID)
                        {
                            TargetShip = ship;
                            break;
                        }
                DefenderTop = !ssr._bUpperStrike;
            }
        }


        /// <summary>
        /// Starts at 30 and grows by one per turn. Japanese fire is held at 50 until turn 20. For
        /// example, turn 5 gives 50 for Japan and 35 for others, and both reach 50 at turn 20.
        /// </summary>
        private uint YearAdjustmentToHit(sides firingSide, uint turn)
        {
            uint adjustment = 30;
            adjustment += turn;
            if (firingSide == sides.Japan && turn < 20)
                adjustment += 20 - turn;
            return adjustment;
        }

        private uint FireGuns(NavalGun guns, uint numGuns, GameNode gameNode)
        {
            // Worked example: adjustment 50, 10000 tons (+120), speed 30 (-18) and range 15000
            // (-15) give 159, so 0.159 per shot before scaling by CombatEfficiency. Nothing clamps
            // the result: a value of 0 or less means no hits, and 1 or more means every shot hits.
            double probHit = 22;
            probHit += YearAdjustmentToHit(FiringShip.side, gameNode.turn);
            probHit += 0.012*TargetShip.Tonnage;
            probHit -= 0.6*TargetShip.FunctionalSpeed;
            probHit -= 0.001*CombatRange;
            probHit /= 1000;
            probHit *= FiringShip.CombatEfficiency;

            // Ten rolls per unit of rate of fire per gun, so ROF 2 with 8 guns gives 160 rolls.
            uint numShots = 10*guns.ROF*numGuns;
            uint hits = 0;
            for (var i = 0; i < numShots; i++)
                if (gameNode.rand.NextDouble() < probHit)
                    hits++;

            return hits;
        }


        /// <summary>
        /// Range bands: under 10000 uses the 5k value, 10000 to 19999 the 15k value, and 20000 or
        /// more the 25k value.
        /// </summary>
        private double PenAtRange(NavalGun gun)
        {
            if (CombatRange < 10000)
                return gun.PenAt5k;
            else if (CombatRange < 20000)
                return gun.PenAt15k;
            else
                return gun.PenAt25k;
        }

        /// <summary>
        /// A shell that cannot pierce the belt does one third of its damage. The product is
        /// truncated, so 5 hits of 6 damage against thicker armour give 10, and 1 hit of 2 gives 0.
        /// A null gun adds nothing.
        /// </summary>
        private uint CalcDamageForGun(NavalGun gun, uint hits)
        {
            uint gunDamage = 0;
            if (gun != null)
            {
                double damagePerShell = gun.Damage;
                if (PenAtRange(gun) < TargetShip.BeltArmor)
                    damagePerShell = damagePerShell/3;
                gunDamage += (uint) (hits*damagePerShell);
            }
            return gunDamage;
        }

        private void CalcDamage()
        {
            damage = 0;
            damage += CalcDamageForGun(FiringShip.MainGunType, numMainGunHits);
            damage += CalcDamageForGun(FiringShip.SecGunType, numSecGunHits);
        }


        /// <summary>
        /// Does nothing unless both ships are set. Each call overwrites the hit counts and the
        /// damage.
        /// </summary>
        public virtual void CalcResults(GameNode gameNode)
        {
            if (FiringShip != null && TargetShip != null)
            {
                numMainGunHits = FireGuns(FiringShip.MainGunType, FiringShip.FunctionalMainGuns, gameNode);
                numSecGunHits = FireGuns(FiringShip.SecGunType, FiringShip.FunctionalSecGuns, gameNode);
                CalcDamage();
            }
        }

        /// <summary>
        /// Only main gun hits count toward ShellHits and the battle link; secondary hits add damage
        /// only. Main guns with Damage 5 or more are tallied as heavy, and smaller ones as medium.
        /// </summary>
        public virtual void ApplyDamageToShip()
        {
            if (FiringShip != null && TargetShip != null && !bDamageApplied)
            {
                TargetShip.AddPendingDamage(damage);
                TargetShip.ShellHits += numMainGunHits;
                TargetShip.ShowDamageRecap = true;
                if (TargetShip.DisplayButton != null)
                {
                    TargetShip.DisplayButton.UpdateDamageRecapDisplay();
                    TargetShip.DisplayButton.UpdateDisplay();
                }
                if (TargetShip._battleLink != null)
                {
                    if (FiringShip.MainGunType.Damage >= 5)
                        TargetShip._battleLink._HeavyShellHits += (int) numMainGunHits;
                    else
                        TargetShip._battleLink._MediumShellHits += (int) numMainGunHits;
                }
                bDamageApplied = true;
            }
        }
    }
}
