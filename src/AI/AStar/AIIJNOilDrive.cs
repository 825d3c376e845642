/*
 * Japanese-side AI script that reports itself appropriate when Japan holds Formosa and either oil
 * is critical late enough, or the Allies hold both Luzon and Leyte, or both Borneo and Singapore,
 * past set turns. GetLocs looks up six named locations once and keeps them in fields.
 * IsAppropriate calls GetLocs, but ScoreLocations does not, so scoring relies on the earlier
 * lookup. On its first scoring after activation the script rolls a force goal and draws one of
 * eight ordered target lists, weighted by the port value and AIWeightedPlayerFactorsAssigned of
 * Luzon and Singapore. That list then stays fixed until Deactivate clears it.
 */
namespace WPPXNA.AI.AStar
{

    public class AIIJNOilDrive : WPPXNA.AI.AIScript
    {
        // private variables
        private WPPXNA.Elements.Location locFormosa;

        private WPPXNA.Elements.Location locLuzon;

        private WPPXNA.Elements.Location locLeyte;

        private WPPXNA.Elements.Location locBorneo;

        private WPPXNA.Elements.Location locSingapore;

        /// <summary>
        /// Java is needed only by ScoreLocations, not by IsAppropriate, and only modes 3 and 4 put
        /// it on the target list.
        /// </summary>
        private WPPXNA.Elements.Location locJava;

        /// <summary>
        /// The base constructor receives the Japan side, so this script only ever plans for the
        /// Japanese player.
        /// </summary>
        public AIIJNOilDrive(WPPXNA.Elements.GameNode gn) : base(gn, WPPXNA.Elements.sides.Japan)
        {
            ScriptName = "Oil Drive";
        }

        /// <summary>
        /// The guard tests only locFormosa. The lookup repeats on every call while Formosa is
        /// missing, and stops for good once Formosa is found, even if another island came back
        /// null.
        /// </summary>
        protected void GetLocs()
        {
            if (!(_locList == null) && locFormosa == null)
                {
                locFormosa = _locList.GetLocationByName("Formosa");
                locLuzon = _locList.GetLocationByName("Luzon");
                locLeyte = _locList.GetLocationByName("Leyte");
                locBorneo = _locList.GetLocationByName("Borneo");
                locSingapore = _locList.GetLocationByName("Singapore");
                locJava = _locList.GetLocationByName("Java");
            }
        }

        // AI-specific data
        // determine if we should use this script (all info known up-front should have been collected by now)
        public override bool IsAppropriate()
        {
            UpdateSituationFlags();
            GetLocs();
            // A map without one of the islands read below never fits the oil drive.
            if (locFormosa == null || locLuzon == null || locLeyte == null || locBorneo == null || locSingapore == null)
            {
                return false;
            }
            // The single & still gives the same result as &&. Example: on turn 5 with Luzon and
            // Leyte Allied and Borneo still Japanese, the second clause holds, so the script fits
            // if Formosa is Japanese.
            return locFormosa.side == WPPXNA.Elements.sides.Japan & ((_isOilCritical && _gn.turn > 6) || (_gn.turn > 2 && locLuzon.side == WPPXNA.Elements.sides.Allies && locLeyte.side == WPPXNA.Elements.sides.Allies) ||
                   (_gn.turn > 4 && locBorneo.side == WPPXNA.Elements.sides.Allies && locSingapore.side == WPPXNA.Elements.sides.Allies));
        }

        // AI defaults - compute location weighting for the entire OOB
        public override void ScoreLocations()
        {
            // The base call counts the active turn, and ClearLocScores then wipes the location
            // scores. Only the oil targets chosen below get scored by ScoreTargetList.
            base.ScoreLocations();
            // With no location list nothing is cleared or scored, and the base scores stay as the
            // base call left them.
            if (_locList != null)
            {
                // build the oil target list
                ClearLocScores();
                // A missing Java blocks scoring here even though IsAppropriate accepted the map.
                if (((locFormosa != null && locLuzon != null) && locLeyte != null) && locBorneo != null && locSingapore != null && locJava != null)
                {
                    WPPXNA.Elements.OOB oob = _gn.GetOOB(WPPXNA.Elements.sides.Japan);
                    if (oob == null)
                    {
                        // Returning here leaves the scores cleared, with no target scored and
                        // TargetList untouched.
                        return;
                    }
                    // set the Formosa air base as the AI forward base
                    _locForwardBase = locFormosa;
                    // A list kept from an earlier call is reused, so the odds and the target order
                    // are drawn once per activation.
                    if (TargetList == null)
                        {
                        // Odds rises by half of the dice result; a dice value of 0.5 gives 0.75.
                        double Odds = 0.5 + _gn.BellCurve3Dice() / 2.0; // average result is 75% performance, bad is 50%, good is 100%
                        _dDesiredForces = Odds * _gn._stratAI.PotentialForcesForSide(WPPXNA.Elements.sides.Japan);
                        TargetList = new System.Collections.Generic.List<WPPXNA.Elements.Location>(6);
                        int mode; // randomly build target list
                        // All four draws are taken even when mode is forced to 1 below, so the
                        // random sequence advances by the same amount either way.
                        double dRand1 = _gn.rand.NextDouble();
                        double dRand2 = _gn.rand.NextDouble();
                        double dRand3 = _gn.rand.NextDouble();
                        double dRand4 = _gn.rand.NextDouble();
                        double PlanePortion, NavyPortion;
                        PlanePortion = 0;
                        NavyPortion = 0;
                        // A zero or negative potential skips the division below and falls back to
                        // mode 1.
                        if (_gn._stratAI._PotentialPlayerForces > 0)
                        {
                            // Each portion averages a port-value fraction with the location's
                            // share of potential player forces; a port value of 40 and a share of
                            // 0.2 give (0.4 + 0.2) / 2 = 0.3.
                            PlanePortion = (locLuzon.PortValue / 100.0 + locLuzon.AIWeightedPlayerFactorsAssigned / _gn._stratAI._PotentialPlayerForces) / 2;
                            NavyPortion = (locSingapore.PortValue / 100.0 + locSingapore.AIWeightedPlayerFactorsAssigned / _gn._stratAI._PotentialPlayerForces) / 2;
                            // If dRand1 clears PlanePortion, the result is mode 2 when dRand2 also
                            // clears NavyPortion, else mode 1 (60%) or 4. Otherwise, when dRand2
                            // clears NavyPortion, the two sums pick 6 or 8; if not, dRand3 against
                            // PlanePortion chooses 5 or 7 (even odds) or 3.
                            if (dRand1 > PlanePortion)
                            {
                                if (dRand2 > NavyPortion)
                                    mode = 2;
                                else
                                    if (dRand3 > 0.4)
                                        mode = 1;
                                    else
                                        mode = 4;
                            }
                            else
                            {
                                if (dRand2 > NavyPortion)
                                {
                                    if (dRand3 + PlanePortion < dRand4 + NavyPortion)
                                        mode = 6;
                                    else
                                        mode = 8;
                                }
                                else
                                    if (dRand3 > PlanePortion)
                                        if (dRand4 > 0.5)
                                            mode = 5;
                                        else
                                            mode = 7;
                                    else
                                        mode = 3;
                            }
                        }
                        else
                            mode = 1;
                        // Each mode adds three or four targets in a set order, and mode 8 shares
                        // its list with default.
                        switch (mode)
                        {
                            case 1:
                                TargetList.Add(locLuzon);
                                TargetList.Add(locLeyte);
                                TargetList.Add(locBorneo);
                                TargetList.Add(locSingapore);
                                break;
                            case 2:
                                TargetList.Add(locLuzon);
                                TargetList.Add(locLeyte);
                                TargetList.Add(locSingapore);
                                TargetList.Add(locBorneo);
                                break;
                            case 3:
                                TargetList.Add(locLeyte);
                                TargetList.Add(locBorneo);
                                TargetList.Add(locJava);
                                break;
                            case 4:
                                TargetList.Add(locLuzon);
                                TargetList.Add(locBorneo);
                                TargetList.Add(locJava);
                                break;
                            case 5:
                                TargetList.Add(locLeyte);
                                TargetList.Add(locLuzon);
                                TargetList.Add(locBorneo);
                                break;
                            case 6:
                                TargetList.Add(locLeyte);
                                TargetList.Add(locLuzon);
                                TargetList.Add(locSingapore);
                                break;
                            case 7:
                                TargetList.Add(locLeyte);
                                TargetList.Add(locBorneo);
                                TargetList.Add(locLuzon);
                                break;
                            case 8:
                            default:
                                TargetList.Add(locLeyte);
                                TargetList.Add(locBorneo);
                                TargetList.Add(locSingapore);
                                break;
                        }
                    }
                    // Runs on every call against the kept TargetList, after the scores were
                    // cleared above.
                    ScoreTargetList();
                }
            }
        }

        public override void Deactivate()
        {
            // Dropping the list makes the next activation reroll Odds, _dDesiredForces and the
            // target order.
            TargetList = null;
            base.Deactivate();
        }
    }
}
