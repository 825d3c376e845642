/*
 * Japanese strategic AI script that plans an advance ending at Brisbane along one of four routes
 * through named South Pacific locations. IsAppropriate refreshes the shared situation flags, looks
 * the eight locations up into fields and decides whether the plan applies. ScoreLocations relies
 * on those fields, so it must run after IsAppropriate. On the first scoring call after activation
 * it sets the desired force size and draws a route into TargetList. Each call then picks a forward
 * base and hands scoring to the base-class helpers, and Deactivate drops the route so the next
 * activation draws a new one.
 */
using System.Collections.Generic;
using WPPXNA.Elements;

namespace WPPXNA.AI
{
    public class AIIJNRaidBrisbane : AIScript
    {
        /// <summary>
        /// Filled by IsAppropriate on every call; each stays null when its name is not in the
        /// location list.
        /// </summary>
        private Location locTruk;
        private Location locRabaul;
        private Location locGuadal;
        private Location locPortMoresby;
        private Location locJava;
        private Location locHollandia;
        private Location locPortDarwin;
        private Location locBrisbane;

        public AIIJNRaidBrisbane(GameNode gn)
            : base(gn, sides.Japan)
        {
            ScriptName = "Raid Brisbane";
        }

        public override bool IsAppropriate()
        {
            UpdateSituationFlags();

            bool bAppropriate = false;
            // Any crisis flag rules the raid out; UpdateSituationFlags also sets the sea-lanes
            // flag whenever Japan holds a location with a sea lane.
            bAppropriate = !_isOilCritical && !_isBombingCritcalForJapan && !_isSeaLanesCritical;

            locTruk = _locList.GetLocationByName("Truk");
            locRabaul = _locList.GetLocationByName("Rabaul");
            locGuadal = _locList.GetLocationByName("Guadalcanal");
            locPortMoresby = _locList.GetLocationByName("Port Moresby");
            locJava = _locList.GetLocationByName("Java");
            locHollandia = _locList.GetLocationByName("Hollandia");
            locPortDarwin = _locList.GetLocationByName("Port Darwin");
            locBrisbane = _locList.GetLocationByName("Brisbane");


            // If any of the eight names is missing, the holding and patrol tests are skipped and
            // only the crisis flags and the turn limit decide.
            if (locTruk != null && locBrisbane != null &&
                locRabaul != null && locGuadal != null && locPortMoresby != null
                && locJava != null && locHollandia != null && locPortDarwin != null)
            {
                // Every route starts at Truk or Java, so at least one of them must be Japanese.
                bAppropriate &= (locTruk.side == sides.Japan || locJava.side == sides.Japan);
                // Brisbane must need no patrol, unless the overall force odds exceed 2.
                bAppropriate &= locBrisbane.PatrolRequired == 0 || _gn._stratAI.AIOverallForceOdds > 2;
            }

            // The base ScoreLocations counts turns and Deactivate resets them, so this returns
            // false once six scoring turns have passed in one activation.
            bAppropriate &= _turnsActive < 6;

            return bAppropriate;
        }

        /// <summary>
        /// Appends one route to TargetList, drawn at random with weights that grow for each
        /// waypoint Japan holds. With every location Japanese the weights are direct 90, Port
        /// Moresby 60, Hollandia 65 and Java 50, out of 265. Losing Truk zeroes the three routes
        /// that start there, and losing Java zeroes the Java route.
        /// </summary>
        protected void PickRoute()
        {
            if ((locTruk == null || locBrisbane == null || locRabaul == null || locGuadal == null ||
                locPortMoresby == null || locJava == null || locHollandia == null || locPortDarwin == null))
            {
                return;
            }


            uint weightDirect = 30;
            uint weightPortMoresby = 20;
            uint weightHollandia = 5;
            uint weightJava = 10;

            if (locRabaul.side == sides.Japan) {
                weightDirect += 20;
                weightPortMoresby += 20;
            }
            if (locGuadal.side == sides.Japan) {
                weightDirect += 40;
            }
            if (locHollandia.side == sides.Japan) {
                weightHollandia += 20;
            }
            if (locPortDarwin.side == sides.Japan) {
                weightHollandia += 20;
                weightJava += 20;
            }
            if (locPortMoresby.side == sides.Japan) {
                weightPortMoresby += 20;
                weightHollandia += 20;
                weightJava += 20;
            }

            if (locTruk.side != sides.Japan)
            {
                weightDirect = 0;
                weightPortMoresby = 0;
                weightHollandia = 0;
            }
            if (locJava.side != sides.Japan)
                weightJava = 0;


            // rand falls in [0, weightSum) and the cumulative bands pick the route; when every
            // weight is zero, rand is 0, no band matches and the Java route is taken.
            uint weightSum = weightDirect + weightPortMoresby + weightHollandia + weightJava;
            double rand = _gn.rand.NextDouble() * weightSum;
            if (rand < weightDirect) {
                TargetList.Add(locTruk);
                TargetList.Add(locRabaul);
                TargetList.Add(locGuadal);
                TargetList.Add(locBrisbane);
            }
            else if (rand < (weightDirect + weightPortMoresby)) {
                TargetList.Add(locTruk);
                TargetList.Add(locRabaul);
                TargetList.Add(locPortMoresby);
                TargetList.Add(locBrisbane);
            }
            else if (rand < (weightDirect + weightPortMoresby + weightHollandia))  {
                TargetList.Add(locTruk);
                TargetList.Add(locHollandia);
                TargetList.Add(locPortDarwin);
                TargetList.Add(locPortMoresby);
                TargetList.Add(locBrisbane);
            }
            else {
                TargetList.Add(locJava);
                TargetList.Add(locPortDarwin);
                TargetList.Add(locPortMoresby);
                TargetList.Add(locBrisbane);
            }

        }

        public override void ScoreLocations()
        {
            // Counts the active turns that IsAppropriate limits.
            base.ScoreLocations();
            if (_locList != null) {
                ClearLocScores();


                if (locTruk == null || locBrisbane == null || locRabaul == null || locGuadal == null ||
                    locPortMoresby == null || locJava == null || locHollandia == null || locPortDarwin == null) {
                        return;
                }

                OOB oob = _gn.GetOOB(sides.Japan);
                if (oob == null) {
                    return;
                }

                // With 25% chance the forward base is the first acceptable route entry; otherwise
                // the loop keeps replacing it with each later entry that beats the current one.
                bool newLine = _gn.rand.NextDouble() < 0.25;

                // Reset to Truk on every call, so the forward base is chosen afresh each turn.
                _locForwardBase = locTruk;

                // TargetList is null only after construction or Deactivate, so the force size and
                // route stay fixed for the rest of the activation.
                if (TargetList == null) {

                    //desired forces should be some percentage (50%) of potential forces, plus a random
                    //bit on the BellCurve
                    double dCurve = 0.5 * _gn.BellCurve3Dice();
                    _dDesiredForces = dCurve *  _gn._stratAI.PotentialForcesForSide(sides.Japan);


                    TargetList = new List<Location>(8);
                    PickRoute();
                    // The route's first waypoint, Truk or Java, becomes the starting forward base
                    // on the turn the route is drawn.
                    if (TargetList.Count > 0)
                        _locForwardBase = TargetList[0];
                }

                // Must come before the forward-base loop, because IsBetterForwardBase uses the
                // first enemy base for its path check.
                FindFirstTarget();


                foreach (Location loc in TargetList)
                {
                    if (IsGoodForwardBase(loc)) {
                        _locForwardBase = loc;
                        if (newLine)
                            break;
                    }
                }

                if (_locForwardBase == null)
                    _locForwardBase = locTruk;

                ScoreTargetList();
            }
        }

        public override void Deactivate()
        {
            // Forces a new route and force size on the next activation.
            TargetList = null;
            base.Deactivate();
        }
    }
}
