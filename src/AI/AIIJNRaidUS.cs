/*
 * A Japanese AI script that plans a carrier raid on the West Coast. IsAppropriate allows it only
 * while oil, bombing and sea lanes are all not critical, Japan holds Iwo Jima and Okinawa, the
 * West Coast needs no patrol or overall force odds exceed 2.0, and fewer than five turns have been
 * active. Each ScoreLocations call looks up eight named locations, picks a route once per
 * activation with the weighted draw in PickRoute, chooses a forward base along it and scores the
 * target list. Deactivate drops the route so the next activation draws a new one.
 */
using System.Collections.Generic;
using WPPXNA.Elements;

namespace WPPXNA.AI
{
    public class AIIJNRaidUS : AIScript
    {
        #region variables

        /// <summary>
        /// Set only by IsAppropriate, so PickRoute depends on IsAppropriate having run first to end
        /// each route at the West Coast.
        /// </summary>
        private Location locWestCoast;

        /// <summary>
        /// Looked up again on every ScoreLocations call before PickRoute reads them.
        /// </summary>
        private Location locHomeI, locAleutians, locTarawa, locKwaj, locTruk, locPalmyra, locMidway, locPearl;

        #endregion

        #region methods

        public AIIJNRaidUS(GameNode gn)
            : base(gn, sides.Japan)
        {
            ScriptName = "Raid West Coast";
        }

        /// <summary>
        /// Goal is to conduct a raid on the west coast, to cause carriers to stay locked down nearby and decrease OOS.
        /// IJN needs to be able to reach West Coast, and prob have both Iwo and Okinawa.
        /// </summary>
        public override bool IsAppropriate()
        {
            // Called before the situation flags below are read.
            this.UpdateSituationFlags();
            bool appr = false;

            // Starts true only when none of the three critical flags is set, and every later step
            // can only clear it.
            appr = !this._isOilCritical && !this._isBombingCritcalForJapan && !this._isSeaLanesCritical;

            // IJN needs to be able to reach West Coast, and prob have both Iwo and Okinawa
            this.locWestCoast = this._locList.GetLocationByName("West Coast");
            Location locIwo = this._locList.GetLocationByName("Iwo Jima");
            Location locOkinawa = this._locList.GetLocationByName("Okinawa");
            // If any of these three lookups fails, the ownership and patrol tests are skipped, and
            // only the critical flags and the turn count decide.
            if (this.locWestCoast != null && locIwo != null && locOkinawa != null)
            {
                appr &= locIwo.side == sides.Japan && locOkinawa.side == sides.Japan;
                // Example: with PatrolRequired 0 this passes whatever the odds; otherwise odds of
                // 2.5 pass and exactly 2.0 fails.
                appr &= (this.locWestCoast.PatrolRequired == 0 || this._gn._stratAI.AIOverallForceOdds > 2.0);
            }

            // Lets the script stay appropriate only while the active-turn count is 0 to 4.
            appr &= this._turnsActive < 5u;

            return appr;
        }

        /// <summary>
        /// Adds one of six routes to TargetList, each ending at the West Coast, chosen at random in
        /// proportion to weights that grow with the islands Japan holds.
        /// </summary>
        protected void PickRoute()
        {
            // ScoreLocations returns before calling this if any of the eight lookups failed, so
            // only these two are checked again here.
            if (this.locHomeI == null || this.locAleutians == null)
            {
                return;
            }

            // default
            uint wt1 = 60;

            // use this if Pearl falls
            uint wt2 = 10;

            // use this if Pearl and Kwaj fall
            uint wt3 = 5;
            uint wt4 = 10;

            // use this if Pearl and Tarawa fall
            uint wt5 = 5;
            uint wt6 = 10;

            if (this.locAleutians.side == sides.Japan)
            {
                wt1 += 40;
            }

            if (this.locMidway.side == sides.Japan)
            {
                wt2 += 20;
            }

            if (this.locKwaj.side == sides.Japan)
            {
                wt3 += 15;
                wt4 += 15;
            }

            if (this.locTarawa.side == sides.Japan)
            {
                wt5 += 15;
                wt6 += 15;
            }

            if (this.locPalmyra.side == sides.Japan)
            {
                wt4 += 25;
                wt6 += 25;
            }

            // Without Truk, only the Aleutians route and the Midway–Pearl route can be drawn.
            if (this.locTruk.side != sides.Japan)
            {
                // drop everything but sea route
                wt3 = 0;
                wt4 = 0;
                wt5 = 0;
                wt6 = 0;
            }

            // Example: with every island Japanese the weights are 100, 30, 20, 50, 20, 50, for a
            // total of 270; with none held and no Truk, the total is 60 + 10 = 70.
            uint totWt = wt1 + wt2 + wt3 + wt4 + wt5 + wt6;

            // The draw lies in [0, totWt), and the cumulative thresholds below pick the band it
            // falls in. Example: 120 out of 270 is in [100, 130), which gives the Midway route.
            double dec = this._gn.rand.NextDouble() * totWt;

            if (dec < wt1)
            {
                this.TargetList.Add(this.locHomeI);
                this.TargetList.Add(this.locAleutians);
                this.TargetList.Add(this.locWestCoast);
            }

            // Hawaii capped
            else if (dec < wt1 + wt2)
            {
                this.TargetList.Add(this.locHomeI);
                this.TargetList.Add(this.locMidway);
                this.TargetList.Add(this.locPearl);
                this.TargetList.Add(this.locWestCoast);
            }

            // Hawaii and Kwaj capped
            else if (dec < wt1 + wt2 + wt3)
            {
                this.TargetList.Add(this.locTruk);
                this.TargetList.Add(this.locKwaj);
                this.TargetList.Add(this.locPearl);
                this.TargetList.Add(this.locWestCoast);
            }
            else if (dec < wt1 + wt2 + wt3 + wt4)
            {
                this.TargetList.Add(this.locTruk);
                this.TargetList.Add(this.locKwaj);
                this.TargetList.Add(this.locPalmyra);
                this.TargetList.Add(this.locWestCoast);
            }

            // Hawaii and Tarawa capped
            else if (dec < wt1 + wt2 + wt3 + wt4 + wt5)
            {
                this.TargetList.Add(this.locTruk);
                this.TargetList.Add(this.locTarawa);
                this.TargetList.Add(this.locPearl);
                this.TargetList.Add(this.locWestCoast);
            }

            else
            {
                this.TargetList.Add(this.locTruk);
                this.TargetList.Add(this.locTarawa);
                this.TargetList.Add(this.locPalmyra);
                this.TargetList.Add(this.locWestCoast);
            }
        }

        public override void ScoreLocations()
        {
            // Counts the active turns that IsAppropriate limits.
            base.ScoreLocations();
            if (this._locList != null)
            {
                // Scores are cleared on every call, before the early returns, so a failed lookup
                // leaves this script with no scores at all.
                this.ClearLocScores();

                // Get locs 
                this.locTarawa = this._locList.GetLocationByName("Tarawa");
                this.locKwaj = this._locList.GetLocationByName("Kwajalein");
                this.locTruk = this._locList.GetLocationByName("Truk");
                this.locPalmyra = this._locList.GetLocationByName("Palmyra");
                this.locMidway = this._locList.GetLocationByName("Midway");
                this.locPearl = this._locList.GetLocationByName("Hawaiian Is");
                this.locHomeI = this._locList.GetLocationByName("Home Islands");
                this.locAleutians = this._locList.GetLocationByName("Aleutian Is");

                // abort if a something wrong
                if (this.locTarawa == null || this.locKwaj == null || this.locTruk == null || this.locPalmyra == null
                    || this.locMidway == null || this.locPearl == null || this.locHomeI == null || this.locAleutians == null)
                {
                    return;
                }

                OOB oob = _gn.GetOOB(sides.Japan);
                if (oob == null)
                {
                    return;
                }

                // will be used to pick a forward base
                bool bPickForwardBase = (this._gn.rand.NextDouble() < 0.25);

                // Home Islands is the default when no route location qualifies.
                this._locForwardBase = this.locHomeI;

                // set goals
                if (this.TargetList == null)
                {
                    // The desired force is half of a three-dice bell-curve draw times the
                    // potential Japanese forces, drawn once per activation together with the
                    // route.
                    double mult = 0.5 * this._gn.BellCurve3Dice();

                    this._dDesiredForces = mult * this._gn._stratAI.PotentialForcesForSide(sides.Japan);

                    this.TargetList = new List<Location>(8);
                    this.PickRoute();
                }
                
                // Current goal score frontline locs, set a forward base
                this.FindFirstTarget();

                foreach (Location loc in this.TargetList)
                {
                    if (this.IsGoodForwardBase(loc))
                    {
                        this._locForwardBase = loc;
                        if (bPickForwardBase)
                        {
                            break;
                        }
                    }
                }

                // Make sure forward base is sane
                if (this._locForwardBase == null)
                {
                    this._locForwardBase = this._locList.GetLocationByName("Home Islands");
                }

                // Runs after the forward base is fixed, using the route and base chosen above.
                this.ScoreTargetList();
            }
        }

        /// <summary>
        /// Nulling TargetList makes the next ScoreLocations draw a new route and a new desired
        /// force.
        /// </summary>
        public override void Deactivate()
        {
            this.TargetList = null;
            base.Deactivate();
        }

        #endregion
    }
}
