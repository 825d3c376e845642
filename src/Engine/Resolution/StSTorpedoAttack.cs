/*
 * Replaces gunfire with a single torpedo roll: a 25 percent hit chance, with damage reduced for
 * thicker belt armour. It reuses the base class's ship fields, PostProcess and serialisation, and
 * adds the hit flag to both save formats after the base fields.
 */
using System;
using System.Xml;
using System.IO;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    public class StSTorpedoAttack : StSBattle
    {
        public bool DoesTorpedoHit;

        public StSTorpedoAttack() : base("StSTorpedo")
        {
        }

        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);
            if (ciCompare.Compare(AttrName, "DoesTorpedoHit") == 0)
                DoesTorpedoHit = bool.Parse(AttrValue);
        }

        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            // This is written after the base attributes, and SetAttribute reads it back by name.
            WriteAttributeNameValue(writer, "DoesTorpedoHit", DoesTorpedoHit.ToString());
        }

        #region Save / Restore support

        /// <summary>
        /// The hit flag follows the base fields, matching the order in ReadAttributes.
        /// </summary>
        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            writer.Write(DoesTorpedoHit);
        }

        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            DoesTorpedoHit = reader.ReadBoolean();
        }

        #endregion

        /// <summary>
        /// Needs only TargetShip. With belt armour 10 the divisor is 1 + ln 10, about 3.30, so the
        /// base of 400 drops to about 121 before the BellCurve2Dice multiplier. Armour of 1 or less
        /// leaves the base at 400.
        /// </summary>
        public override void CalcResults(GameNode gameNode)
        {
            if (TargetShip != null)
                if (gameNode.rand.NextDouble() < .25)
                {
                    DoesTorpedoHit = true;
                    double adjust = 1;
                    if (TargetShip.BeltArmor > 1)
                        adjust = 1 + Math.Log(TargetShip.BeltArmor);
                    double base_dmg = 400;
                    if (adjust > 0)
                        base_dmg = base_dmg/adjust;
                    damage = (uint) (gameNode.BellCurve2Dice()*base_dmg);
                }
                else
                {
                    DoesTorpedoHit = false;
                    damage = 0;
                }
        }

        /// <summary>
        /// Applies damage only on a hit and counts it as a torpedo hit on the battle link.
        /// ShellHits is not changed.
        /// </summary>
        public override void ApplyDamageToShip()
        {
            if (TargetShip != null && DoesTorpedoHit)
            {
                TargetShip.AddPendingDamage(damage);
                TargetShip.ShowDamageRecap = true;
                if (TargetShip.DisplayButton != null)
                {
                    TargetShip.DisplayButton.UpdateDamageRecapDisplay();
                    TargetShip.DisplayButton.UpdateDisplay();
                }
                if (TargetShip._battleLink != null)
                    TargetShip._battleLink._numTorpHits++;
            }
        }
    }
}
