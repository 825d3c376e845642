/*
 * Runs a Japanese AI campaign plan whose every possible route ends at "Hawaiian Is". IsAppropriate
 * decides whether the plan may activate, based on situation flags and on who owns three named
 * locations. ScoreLocations stores seven named locations in fields and rejects the plan if any is
 * missing. When TargetList is null, it sets a desired force level and calls PickRoute, which fills
 * TargetList with one weighted random route. It then picks a forward base from that list and
 * scores the targets. Deactivate sets TargetList back to null, so the next activation draws a new
 * route.
 */
using System.Collections.Generic;


using WPPXNA.Elements;



namespace WPPXNA.AI
{
    public class AIIJNGetPearlScript : AIScript
    {
        private Location locMarianas;
        private Location locTarawa;
        private Location locKwaj;
        private Location locTruk;
        private Location locPalmyra;
        private Location locMidway;
        private Location locPearl;


        public AIIJNGetPearlScript(GameNode gn)
            : base(gn, sides.Japan)
        {
            ScriptName = "Take Hawaii";
        }

        public override bool IsAppropriate()
        {
            UpdateSituationFlags();

            bool retval = false;

            // retval starts true only when none of the oil, bombing or sea-lane flags is set; the
            // location test below can only narrow it through &=.
            retval = !_isOilCritical && !_isBombingCritcalForJapan && !_isSeaLanesCritical;

            // trigger point - if Hawaiian Is is non-Japanese and Iwo and Okinawa are Japanese
            Location locPearl = _locList.GetLocationByName("Hawaiian Is");
            Location locIwo = _locList.GetLocationByName("Iwo Jima");
            Location locOki = _locList.GetLocationByName("Okinawa");

            // If any of the three names is not found, the ownership test is skipped and the flags
            // alone decide.
            if (locPearl != null && locIwo != null && locOki != null)
            {
                retval &= (locPearl.side != sides.Japan &&
                            locIwo.side == sides.Japan && locOki.side == sides.Japan);
            }

            return retval;
        }

        // called when activated to decide the route
        protected void PickRoute()
        {
            // The route locations used below come from fields that ScoreLocations fills and
            // null-checks just before calling this, so this must run only after that check.
            Location locHJ = _locList.GetLocationByName("Home Islands");
            Location locALU = _locList.GetLocationByName("Aleutian Is");

            // Returning here leaves TargetList empty, so no route is chosen.
            if (locHJ == null || locALU == null)
                return;

            // The six weights are relative chances; unadjusted they total 20+5+10+15+10+5 = 65, so
            // the straight Midway route is drawn about 20 times in 65.
            uint midwayRoute = 20;      // hero route - straight to Midway
            uint altMidwayRoute = 5;    // alternate midway route - Aleutians, Midway, Pearl
            uint alu2PearlRoute = 10;   // another hero - Aleutians to Pearl, don't take Midway

            uint central = 15;      // going the hard route
            uint altCentral = 10;   // alt hard route- Kwaj, Palmyra
            uint altCentral2 = 5;   // the long way around - Marshalls and all

            // modify chances based on Jap control of areas
            if (locMidway.side == sides.Japan)
            {
                midwayRoute += 10;
                altMidwayRoute += 10;
            }
            // if no Truk, really handicap Central Route versions...
            if (locTruk.side != sides.Japan)
            {
                // Zeroing is not final: the Kwajalein and Palmyra boosts below still apply, so
                // with both Japanese the central weights end at 5, 10 and 5.
                central = 0;
                altCentral = 0;
                altCentral2 = 0;
            }
            // if Kwaj Japan, boost those routes
            if (locKwaj.side == sides.Japan)
            {
                central += 5;
                altCentral += 5;
            }
            // if Palmyra japan, boost those routes
            if (locPalmyra.side == sides.Japan)
            {
                altCentral += 5;
                altCentral2 += 5;
            }

            // The three northern weights are never reduced, so the total is at least 35 and the
            // draw below always has a nonempty range.
            uint totalChances = midwayRoute + altMidwayRoute + alu2PearlRoute + central + altCentral + altCentral2;

            // d is uniform in [0, totalChances) and each branch tests it against a running sum.
            // Example: Midway Japanese, Truk not, Kwajalein and Palmyra not gives 30, 15, 10, 0,
            // 0, 0 (total 55); d = 42 fails < 30 but passes < 45, giving Home Islands, Midway,
            // Aleutians, Hawaii.
            double d = _gn.rand.NextDouble() * totalChances;

            if (d < midwayRoute)
            {
                TargetList.Add(locHJ);
                TargetList.Add(locMidway);
                TargetList.Add(locPearl);
                return;
            }
            else if (d < midwayRoute + altMidwayRoute)
            {
                TargetList.Add(locHJ);
                TargetList.Add(locMidway);
                TargetList.Add(locALU);
                TargetList.Add(locPearl);
                return;
            }
            else if (d < midwayRoute + altMidwayRoute + alu2PearlRoute)
            {
                TargetList.Add(locHJ);
                TargetList.Add(locALU);
                TargetList.Add(locPearl);
                return;
            }
            else if (d < midwayRoute + altMidwayRoute + alu2PearlRoute + central)
            {
                // A branch whose weight is 0 can never be taken, because its bound equals the
                // previous bound, which d has already failed.
                TargetList.Add(locTruk);
                TargetList.Add(locKwaj);
                TargetList.Add(locPearl);
                return;
            }
            else if (d < midwayRoute + altMidwayRoute + alu2PearlRoute + central + altCentral)
            {
                TargetList.Add(locTruk);
                TargetList.Add(locKwaj);
                TargetList.Add(locPalmyra);
                TargetList.Add(locPearl);
                return;
            }
            else
            {
                // Only this remainder route goes through Tarawa.
                TargetList.Add(locTruk);
                TargetList.Add(locTarawa);
                TargetList.Add(locPalmyra);
                TargetList.Add(locPearl);
                return;
            }
        }

        public override void ScoreLocations()
        {
            if (_locList != null)
            {
                ClearLocScores();

                // The fields are looked up again on every call, so they follow any change in the
                // location list.
                locMarianas = _locList.GetLocationByName("Marianas Is");
                locTarawa = _locList.GetLocationByName("Tarawa");
                locKwaj = _locList.GetLocationByName("Kwajalein");
                locTruk = _locList.GetLocationByName("Truk");
                locPalmyra = _locList.GetLocationByName("Palmyra");
                locMidway = _locList.GetLocationByName("Midway");
                locPearl = _locList.GetLocationByName("Hawaiian Is");
 
                // Any missing location stops scoring before a route or forward base is chosen.
                if (locTarawa == null || locKwaj == null || locTruk == null || locPalmyra == null || locMidway == null || locPearl == null || locMarianas == null)
                    return;

                OOB oob = _gn.GetOOB(sides.Japan);
                if (oob == null)
                    return;

                // When true, the loop below keeps the first good forward base in route order; when
                // false, it keeps the last one.
                bool bPreferFront = _gn.rand.NextDouble() < 0.5; // 50-50 choice between front and center

                // default fwd base to marianas
                _locForwardBase = locMarianas;

                // if no target list, pick a route based on cicumstances and
                // desired force level
                if (TargetList == null)
                {
                    // The desired force is a bell-curve factor times the forces Japan could field.
                    double rndForce = _gn.BellCurve3Dice();
                    _dDesiredForces = rndForce * _gn._stratAI.PotentialForcesForSide(sides.Japan);

                    // A route is drawn only while TargetList is null, so it persists across calls
                    // until Deactivate clears it.
                    TargetList = new List<Location>(8);
                    PickRoute();
                }

                FindFirstTarget();

                // otherwise pick the closest good target to the target as fwd Base
                foreach (Location loc in TargetList)
                {
                    // If no route entry qualifies, the Marianas default set above remains the
                    // forward base.
                    if (IsGoodForwardBase(loc))
                    {
                        _locForwardBase = loc;
                        if (bPreferFront)
                        {
                            break;
                        }   
                    }
                }
                if (_locForwardBase == null)
                {
                    _locForwardBase = _locList.GetLocationByName("Home Islands");
                }


                ScoreTargetList();
            }
        }

        public override void Deactivate()
        {
            // Setting this to null makes the next ScoreLocations draw a new force level and route.
            TargetList = null;

            base.Deactivate();
        }
    }
}
