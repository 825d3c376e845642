using WPPXNA.Elements;


namespace WPPXNA.Engine.Resolution
{
    /// <summary>
    /// Air strike against a surface target, either a base or ships. The steps of the calculation
    /// are hooks for subclasses.
    /// </summary>
    public class ResolveAirToSurface : ResolveAirtoX
    {
   		public ResolveAirToSurface(string tagType) : base(tagType)
	    {
	    }

        public ResolveAirToSurface(string tagType, GameNode gameNode, Location loc, uint dayOfAction, bool bUpperStrike) : base(tagType, gameNode, loc, dayOfAction, bUpperStrike)
	    {
	    }


        // Given an AirSquadron, and how many of its aircraft are to be involved in the attack, creates
        // an air squadron element for the strike and sets up the display for things
        public AirSquadronElement CreateAirSquadronElementForAttack(AirSquadron squadron, uint numAC)
        {
	        AirSquadronElement ret;

	        // A separate element carrying numAC planes, shown at the parent squadron's screen
	        // position.
	        ret = new AirSquadronElement(squadron, numAC);
	        ret._ScreenPos = squadron._display.ScreenPos;

	        // turn of x' airplanes display in parent airsquadron summary
            squadron._display.ShowNumberOfPlanes = false;

	        return ret;
        }


        // ********************************************************************************
        // Serialization/Deserialization routines
        // ********************************************************************************
        protected virtual void CreateIncrementalsFromBattleList()
        {
        }

        // overloaded here to handle setting the battlelist from a BattleList object received by the client
        // from the server... this is a little different because we have an additional client based
        // reassembling of the items send over for display, as the client does not have the same data structures
        // as are used on the server - (much like for subtask based stuff - players on the client have their
        // assets in multiple task forces and thus we need to create taks force elements
        protected override bool InternalSetClientBattleList(BattleList battleList)
        {
            // The list is only stored here. It is processed in Update during Display, once _Strike
            // is set.
            _clientBattleList = battleList;
            bBattleListSet = true;
            return bBattleListSet;
        }



        // override method fromt the base claass
        protected override void CalcResults()
        {
            _gameNode.theApp.NetLogInfo("ResolveairToSurface.CalcResults called");

            base.CalcResults();

            // Results are only calculated on the server, and only if no battle list has already
            // been set.
            if (!bBattleListSet && !IsNetClient)
            {
                AllocateBombers();
                CalcAAFire();
                CalcBombingResults();
            }
            CreateIncrementalsFromBattleList();

            SetSquadronLists();

            // Update also sets Display after this call, so the state is the same either way.
            _updateState = UpdateState.Display;
        }

        // determines what aircraft from the ResolveTask structure will attack the
        // specific target.
        protected virtual void AllocateBombers()
        {

        }

        protected virtual void CalcAAFire()
        {
        }

        // determins and sets the number of planes lost and how they are lost
        // for the air squadron
        protected virtual void CalcBombingResults()
        {
        }

        protected virtual void CreateResultsDisplay()
        {

        }

        // applies the results from AA Fire to the attackers
        // losses
        protected virtual void ApplyAADamage()
        {

        }

        protected virtual void RestoreParentSquadrons()
        {
            if (_Strike != null)
            {
                foreach (AirSquadron sq in _Strike)
                {
                    if (!sq.IsFighter)
                    {
                        sq._display.ShowNumberOfPlanes = true;
                    }
                }
            }
        }
    }
}
